using System.Linq;
using UnityEngine;

/// <summary>
/// Draws lifeTime * emissionRate mesh particles in one instanced call, looping them along the
/// object's forward axis instead of simulating each one.
/// </summary>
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
	/// Recomputed each access; changing lifeTime or emissionRate after Start can exceed the arrays
	/// sized in Start.
	/// </summary>
	private int particleCount => u.FloatN.RoundToInt(lifeTime * emissionRate);

	private void Start()
	{
		materialPropertyBlock = new MaterialPropertyBlock();
		int num = particleCount;
		transforms = new Matrix4x4[num];
		particles = new Particle[num];
		colors = new Vector4[num];
		for (int i = 0; i < num; i++)
		{
			particles[i].q = Random.rotationUniform;
			particles[i].tBias = Random.value;
			particles[i].scale = Random.Range(scaleMin, scaleMax);
		}
		// Sorting by tBias makes phase order match array order, which the wrap search in Update
		// relies on.
		var list = particles.ToList();
		list.Sort((Particle a, Particle b) => a.tBias.CompareTo(b.tBias));
		particles = list.ToArray();
	}

	private void Update()
	{
		int num = particleCount;
		if (num <= 0)
		{
			return;
		}
		Vector3 position = base.transform.position;
		Quaternion rotation = base.transform.rotation;
		u.Quat.X(rotation);
		Vector3 vector = (u.Quat.Z(rotation) * velocty);
		// Global cycle phase in [0,1); each particle adds its tBias, so e.g. phase 0.8 with tBias
		// 0.3 gives age 0.1.
		float num2 = Time.time / lifeTime % 1f;
		AnimationCurve animationCurve = scale;
		int num3 = 0;
		// Finds where the shifted phases wrap back to 0, i.e. the youngest particle, to start the
		// draw order there.
		for (int i = 1; i < num; i++)
		{
			float num4 = (particles[i - 1].tBias + num2) % 1f;
			float num5 = (particles[i].tBias + num2) % 1f;
			if (num4 >= num5)
			{
				num3 = i;
				break;
			}
		}
		int num6;
		// Orders particles back to front relative to the camera for blending: forward from
		// youngest when emission points toward the camera, reversed otherwise.
		if ((UGen.Dot(vector, CameraManager.instance.targetCameraTransform.position - position) >= 0f))
		{
			num6 = 1;
		}
		else
		{
			// Adding num - 1 keeps the index non-negative when stepping backward, so the modulo
			// stays in range.
			num3 += num - 1;
			num6 = -1;
		}
		for (int j = 0; j < num; j++)
		{
			Particle particle = particles[(j * num6 + num3) % num];
			float num7 = (num2 + particle.tBias) % 1f;
			Matrix4x4 matrix = Matrix4x4.Rotate(particle.q);
			float num8 = particle.scale * animationCurve.Evaluate(num7);
			// Scales only the rotation part; translation is written separately below.
			matrix.m00 *= num8;
			matrix.m01 *= num8;
			matrix.m02 *= num8;
			matrix.m10 *= num8;
			matrix.m11 *= num8;
			matrix.m12 *= num8;
			matrix.m20 *= num8;
			matrix.m21 *= num8;
			matrix.m22 *= num8;
			Vector3 vector2 = position + num7 * vector;
			matrix.m03 = vector2.x;
			matrix.m13 = vector2.y;
			matrix.m23 = vector2.z;
			transforms[j] = matrix;
			colors[j] = color.Evaluate(num7);
		}
		materialPropertyBlock.SetVectorArray("_Color", colors);
		Graphics.DrawMeshInstanced(mesh, 0, material, transforms, num, materialPropertyBlock, UnityEngine.Rendering.ShadowCastingMode.Off, false, 0, CameraManager.camera);
	}
}
