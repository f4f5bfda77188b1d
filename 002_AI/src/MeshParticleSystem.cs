/*
 * Animates a looping stream of mesh particles with no per-particle simulation. Each particle gets
 * a fixed random rotation, scale and phase offset in Start, and each frame its age comes from
 * Time.time. That age moves it along the object's forward axis and drives its scale and color
 * curves. Update orders the instances by age and draws them all in one instanced call with
 * per-instance colors.
 */
using System.Linq;
using UnityEngine;

public class MeshParticleSystem : MonoBehaviour
{
	private struct Particle
	{
		internal Quaternion q;

		internal float tBias;

        internal float scale;
	}

	[SerializeField]
	private Mesh mesh;

	[SerializeField]
	private Material material;

	[SerializeField]
	private float lifeTime;

	[SerializeField]
	private float emissionRate;

	[SerializeField]
	private float velocty;

	[SerializeField]
	private float scaleMin;

	[SerializeField]
	private float scaleMax;

	[SerializeField]
	private Gradient color;

	[SerializeField]
	private AnimationCurve scale;

	private Matrix4x4[] transforms;

	private Vector4[] colors;

	private MaterialPropertyBlock materialPropertyBlock;

	private Particle[] particles;

	/// <summary>
	/// Gives the number of particles alive at once, from lifetime times emission rate; Start sizes
	/// the arrays from it.
	/// </summary>
	private int particleCount => u.FloatN.RoundToInt(lifeTime * emissionRate);

	private void Start()
	{
		materialPropertyBlock = new MaterialPropertyBlock();
		int count = particleCount;
		transforms = new Matrix4x4[count];
		particles = new Particle[count];
		colors = new Vector4[count];
		for (int i = 0; i < count; i++)
		{
			particles[i].q = Random.rotationUniform;
			particles[i].tBias = Random.value;
			particles[i].scale = Random.Range(scaleMin, scaleMax);
		}
		var list = particles.ToList();
		// Sorting by phase offset keeps the ages ascending except at a single wrap point, which
		// Update searches for.
		list.Sort((Particle a, Particle b) => a.tBias.CompareTo(b.tBias));
		particles = list.ToArray();
	}

	private void Update()
	{
		int count = particleCount;
		if (count <= 0)
		{
			return;
		}
		Vector3 position = base.transform.position;
		Quaternion rotation = base.transform.rotation;
		u.Quat.X(rotation);
		Vector3 velocity = u.Quat.Z(rotation) * velocty;
		float phase = Time.time / lifeTime % 1f;
		int startIndex = 0;
		// This loop finds the youngest particle. For example, offsets 0.1, 0.3, 0.6, 0.9 at phase
		// 0.5 give ages 0.6, 0.8, 0.1, 0.4, so startIndex becomes 2.
		for (int i = 1; i < count; i++)
		{
			float previousPhase = (particles[i - 1].tBias + phase) % 1f;
			float currentPhase = (particles[i].tBias + phase) % 1f;
			if (previousPhase >= currentPhase)
			{
				startIndex = i;
				break;
			}
		}
		int step;
		// When the camera lies ahead along the velocity, older particles are nearer to it, so
		// drawing starts with the youngest (ages 0.1, 0.4, 0.6, 0.8 above). Otherwise it starts
		// with the oldest, index 1. Either way the farthest particle comes first.
		if (UGen.Dot(velocity, CameraManager.instance.targetCameraTransform.position - position) >= 0f)
		{
			step = 1;
		}
		else
		{
			// Adding count - 1 keeps the index non-negative when stepping backward, so the modulo
			// stays in range.
			startIndex += count - 1;
			step = -1;
		}
		for (int j = 0; j < count; j++)
		{
			Particle particle = particles[(j * step + startIndex) % count];
			float age = (phase + particle.tBias) % 1f;
			Matrix4x4 matrix = Matrix4x4.Rotate(particle.q);
			float particleScale = particle.scale * scale.Evaluate(age);
			// Scaling the rotation part uniformly and then writing the translation column builds
			// the full transform without another matrix multiply.
			matrix.m00 *= particleScale;
			matrix.m01 *= particleScale;
			matrix.m02 *= particleScale;
			matrix.m10 *= particleScale;
			matrix.m11 *= particleScale;
			matrix.m12 *= particleScale;
			matrix.m20 *= particleScale;
			matrix.m21 *= particleScale;
			matrix.m22 *= particleScale;
			Vector3 particlePosition = position + age * velocity;
			matrix.m03 = particlePosition.x;
			matrix.m13 = particlePosition.y;
			matrix.m23 = particlePosition.z;
			transforms[j] = matrix;
			colors[j] = color.Evaluate(age);
		}
		materialPropertyBlock.SetVectorArray("_Color", colors);
		Graphics.DrawMeshInstanced(mesh, 0, material, transforms, count, materialPropertyBlock, UnityEngine.Rendering.ShadowCastingMode.Off, false, 0, CameraManager.camera);
	}
}
