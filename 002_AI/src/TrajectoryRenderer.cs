/*
 * Predicts a projectile path and draws it for the current frame. SetTrajectoryPoints samples
 * positions at fixed time steps, optionally with gravity, and sphere-casts from each sample to the
 * next against construction, player and bot layers. It stops at the first hit or the last sample
 * and draws an end marker there, chosen by whether the target is on another team. It then either
 * stretches the line renderer from the start to that point or, with no line renderer, draws a
 * marker at each earlier sample. Since Graphics.DrawMesh draws for one frame only, it must be
 * called every frame while aiming. The state only toggles the line object.
 */
using System;
using UnityEngine;
using NewtonVR;

public class TrajectoryRenderer
{
	public enum State : byte
	{
		off,
		drawTarget,
		drawTrajectoryAndTarget
	}

	internal LineRenderer lineRenderer;

	private bool hasLineRenderer => (bool)lineRenderer;

	private bool noTrajectoryMesh;

	private bool wantsGravity;

    private bool showPlaceEnd;

	public State state;

	private bool hasEnemy;

	private Vector3 trajectoryMarkerScale;

	private Mesh trajectoryMarkerMesh;

	private Material trajectoryMarkerMaterial;

	private Vector3 trajectoryMarkerEndHitScale;

	private Mesh trajectoryMarkerEndHitMesh;

	private Material trajectoryMarkerEndHitMaterial;

	private Vector3 trajectoryMarkerEndMissScale;

	private Mesh trajectoryMarkerEndMissMesh;

	private Material trajectoryMarkerEndMissMaterial;

	internal GameObject lineDrawGo;

	internal RaycastHit latestRaycastHit;

	public TrajectoryRenderer(GameObject trajectoryMarkerPrefab, GameObject trajectoryMarkerEndHitPrefab,
        GameObject trajectoryMarkerEndMissPrefab, bool wantLineRenderer, bool _wantsGravity, bool showPlaceEnd = false)
	{
		wantsGravity = _wantsGravity;
        this.showPlaceEnd = showPlaceEnd;
		noTrajectoryMesh = trajectoryMarkerPrefab == null && trajectoryMarkerEndHitPrefab == null &&
                           trajectoryMarkerEndMissPrefab == null;

        trajectoryMarkerScale = UGen.Ref(trajectoryMarkerPrefab)?.transform.localScale ?? Vector3.one;
        trajectoryMarkerMesh = UGen.Ref(trajectoryMarkerPrefab)?.GetComponent<MeshFilter>().sharedMesh;
        trajectoryMarkerMaterial = UGen.Ref(trajectoryMarkerPrefab)?.GetComponent<Renderer>().sharedMaterial;

        trajectoryMarkerEndHitScale = UGen.Ref(trajectoryMarkerEndHitPrefab)?.transform.localScale ?? Vector3.one;
        trajectoryMarkerEndHitMesh = UGen.Ref(trajectoryMarkerEndHitPrefab)?.GetComponent<MeshFilter>().sharedMesh;
        trajectoryMarkerEndHitMaterial = UGen.Ref(trajectoryMarkerEndHitPrefab)?.GetComponent<Renderer>().sharedMaterial;

        trajectoryMarkerEndMissScale = UGen.Ref(trajectoryMarkerEndMissPrefab)?.transform.localScale ?? Vector3.one;
        trajectoryMarkerEndMissMesh = UGen.Ref(trajectoryMarkerEndMissPrefab)?.GetComponent<MeshFilter>().sharedMesh;
        trajectoryMarkerEndMissMaterial = UGen.Ref(trajectoryMarkerEndMissPrefab)?.GetComponent<Renderer>().sharedMaterial;

        // This starts true to match the red line gradient set below, so the first call that hits
        // no enemy recolors the line and marker.
        hasEnemy = true;

        if (wantLineRenderer)
		{
			lineDrawGo = new GameObject("trajectoryRoot");
			lineDrawGo.SetActive(false);
			lineRenderer = UGen.CreateLineRenderer(lineDrawGo, Color.cyan, SingleMonoBehaviour<GameStateManager>.instance.lineMaterialWeaponAim);
			var gradient = new Gradient();
			gradient.colorKeys = new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.red, 1) };
			gradient.alphaKeys = new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
			lineRenderer.colorGradient = gradient;
		}
	}

	public void SetState(State _state)
	{
		if (state != _state)
		{
			state = _state;
			lineDrawGo?.SetActive(state == State.drawTrajectoryAndTarget);
			if (lineRenderer != null)
			{
				// The renderer stays off until the next SetTrajectoryPoints call writes fresh
				// positions, so an old segment is never shown.
				lineRenderer.enabled = false;
			}
		}
	}

	internal void SetActive(bool v)
	{
        SetState(v ? State.drawTrajectoryAndTarget : State.off);
	}

	public void Destroy()
	{
		if (lineDrawGo != null)
		{
			UnityEngine.Object.Destroy(lineDrawGo);
			lineDrawGo = null;
		}
	}

	internal bool isOff => state == State.off;
	
    internal bool isTrajectoryOn => state == State.drawTrajectoryAndTarget;

    public void SetTrajectoryPoints(Vector3 pStartPosition, Vector3 velocity,
        float radius, float trajectoryTimeBetweenMarkers, int numberOfAllowedTrajectoryMarkers,
        Rigidbody ignoreMe = null)
	{
		if (lineDrawGo == null && noTrajectoryMesh)
		{
			return;
		}
		
		// Without gravity the path is straight, so one sample covers the whole span; 0.1 s between
		// 10 markers becomes a single sample at 1.0 s.
		if (!wantsGravity)
		{
			trajectoryTimeBetweenMarkers *= (float)numberOfAllowedTrajectoryMarkers;
			numberOfAllowedTrajectoryMarkers = 1;
		}

		Vector3 from = pStartPosition;
		float sampleTime = trajectoryTimeBetweenMarkers;
		// In free-for-all the local team is byte.MaxValue, so any target with another team value
		// counts as an enemy.
		byte team = Team.isFreeForAll ? byte.MaxValue : PlayerCharacter.localInstance.team;

		bool hitsEnemy = false;
		for (int i = 0; i < numberOfAllowedTrajectoryMarkers; i++)
		{
			Vector3 point = pStartPosition;
			point += velocity * sampleTime;
			if (wantsGravity)
			{
				// Position at time t is start + v·t + ½·g·t², with gravity acting on Y only.
				point.y += (Physics.gravity.y * sampleTime * sampleTime * 0.5f);
			}
			Vector3 direction = point - from;
			float distance = direction.magnitude;
			// Zero velocity makes distance zero and this direction NaN.
			direction /= distance;

			RaycastHit hitInfo;
			bool hasHit = false;
			while (Physics.SphereCast(from, radius, direction, out hitInfo, distance,
				       Layer.constructionLayersMask | Layer.playerMask | Layer.botMask, QueryTriggerInteraction.Ignore))
			{
				// A hit on the ignored rigidbody moves the cast start 1 unit past that hit and
				// recasts the rest. For example, distance 5 with a hit at 1.2 moves 2.2 and
				// recasts 2.8. Once 0.5 or less would remain, it gives up and treats the segment
				// as a miss.
				if (ignoreMe != null && ignoreMe == hitInfo.collider.attachedRigidbody)
				{
					float step = hitInfo.distance + 1f;
					if (distance - step <= 0.5f)
					{
						break;
					}

					from += step * direction;
					distance -= step;
				}
				else
				{
					hasHit = true;
					break;
				}
			}

			if (hasHit || i == numberOfAllowedTrajectoryMarkers - 1)
			{
				if (hasHit)
				{
					// Backing off by the radius along the normal puts the point at the sphere's
					// center as it touched the surface.
					point = (hitInfo.point + hitInfo.normal * radius);
					GameObject go = hitInfo.collider.gameObject;
					PlayerOrAi poa = null;
					// Player and bot colliders carry PlayerOrAi directly; gizmo colliders reach it
					// through their controller.
					if (Layer.IsLayerBot(go) || Layer.IsLayerPlayer(go))
					{
						poa = go.GetComponent<PlayerOrAi>();
					}
					else if (Layer.IsLayerGizmo(go))
					{
						u.Gizmo gizmo = u.GizoStaticHelper.GetGizmo(go);
						if (gizmo)
						{
							poa = gizmo.controller;
						}
					}

					if (poa != null)
					{
						hitsEnemy = team != poa.team;
					}
					UnityStandardAssets.CrossPlatformInput.TouchPad.isTargeting = hitsEnemy;
				}

				// On a miss, hitInfo holds no normal for this point, so the marker faces back
				// along the cast direction; with a line renderer this also happens on hits.
				if (!hasHit || hasLineRenderer)
				{
					hitInfo.normal = -direction;
				}
				var mesh = hitsEnemy ? trajectoryMarkerEndHitMesh : trajectoryMarkerEndMissMesh;
				// The small upward term keeps the up hint non-zero when velocity is zero.
				var lookRotation = Quaternion.LookRotation(-hitInfo.normal, velocity + Vector3.up * 0.0625f);

				if (showPlaceEnd)
				{
					// For placement, the right hand's placeable flag picks the mesh, and the hand
					// supplies the adjusted point and rotation.
					mesh = NVRPlayer.Instance.RightHand.placeable ? trajectoryMarkerEndHitMesh : trajectoryMarkerEndMissMesh;

					if (NVRPlayer.Instance.RightHand.placeable)
                    {
						var t = NVRPlayer.Instance.RightHand.GetPlacementOrientation(point, lookRotation.eulerAngles);
                        point = t.Item1;
						lookRotation = Quaternion.Euler(t.Item2);
					}
				}

				var mat = hitsEnemy ? trajectoryMarkerEndHitMaterial : trajectoryMarkerEndMissMaterial;
				latestRaycastHit = hitInfo;
				if (mesh != null && mat != null)
				{
					// The color is written to the prefab's shared material, so it applies wherever
					// that material is used.
					mat.SetColor(MaterialProp.Color, hitsEnemy ? Color.red : GameStateManager.isInActiveMatch ? Team.GetTeamColor(PlayerCharacter.localInstance.team).reticleColor : Color.cyan);
					// Marker size grows with the square root of camera distance: 4 units gives
					// 0.75 and 16 gives 1.5, so it stays readable far away without growing as fast
					// as distance.
					var scale = 0.375f * Mathf.Sqrt(
						UGen.Distance(CameraManager.instance.transform.position, point));
					var matrix = Matrix4x4.TRS(point, lookRotation, (hasHit ? trajectoryMarkerEndHitScale : trajectoryMarkerEndMissScale) * scale);
					Graphics.DrawMesh(mesh, matrix, mat, 0, null, 0, null, false);
				}

				// Without a line renderer the loop ends here, before the per-sample marker, so
				// only earlier samples get one. With a line renderer, one straight segment runs
				// from start to end point.
				if (!hasLineRenderer)
				{
					break;
				};
				{
					lineRenderer.SetPositions(new[] { pStartPosition, point });
					lineRenderer.enabled = true;
					break;
				}
			}
			if ((lineRenderer == null) && trajectoryMarkerMesh && trajectoryMarkerMaterial)
			{
				var matrix = Matrix4x4.TRS(point, Quaternion.LookRotation(direction), trajectoryMarkerScale);
				Graphics.DrawMesh(trajectoryMarkerMesh, matrix, trajectoryMarkerMaterial, 0, null, 0, null,
					false);
			}

			sampleTime += trajectoryTimeBetweenMarkers;
			from = point;
		}

		// Colors are rewritten only when the enemy result flips, not every frame; the edited
		// gradient is assigned back to take effect.
		if (hasEnemy != hitsEnemy)
		{
			if (lineRenderer)
			{
				var c = hitsEnemy ? Color.red : GameStateManager.isInActiveMatch ? Team.GetTeamColor(PlayerCharacter.localInstance.team).reticleColor : Color.cyan;
				Gradient gradient = lineRenderer.colorGradient;
				gradient.colorKeys = new[] { new GradientColorKey(c, 0), new GradientColorKey(c, 1) };
				lineRenderer.colorGradient = gradient;
			}

			if (!lineRenderer && (trajectoryMarkerMaterial != null))
			{
				trajectoryMarkerMaterial.SetColor(MaterialProp.Color, hitsEnemy ? Color.red : GameStateManager.isInActiveMatch ? Team.GetTeamColor(PlayerCharacter.localInstance.team).reticleColor : Color.cyan);
			}

			hasEnemy = hitsEnemy;
		}
	}
}
