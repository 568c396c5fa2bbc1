/*
 * Draws touch feedback particles: a click burst where each touch begins, and a trailing drag
 * effect that follows the finger once it has moved. Click bursts come from a pool of five
 * instances built in Awake. Update reads only the first touch, then returns finished bursts to the
 * pool. The drag effect is a single instance, created on demand and destroyed shortly after the
 * touch ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GlobalEffectManager : MonoBehaviour {

	[SerializeField] private ParticleSystem _clickPrefab;
	[SerializeField] private ParticleSystem _dragPrefab;

	private List<ParticleSystem> particlePool = new List<ParticleSystem>();
	private List<ParticleSystem> runningParticles = new List<ParticleSystem>();

	private bool isDragging = false;
	private DateTime dragStartDtm;
	private ParticleSystem dragParticle;

	private const int PARTICLE_NUM = 5;
	private const float DRAG_EFFECT_DESTROY_SECS = 1f;

	private void Awake() {
		for(int i = 0; i < PARTICLE_NUM; ++i) {
			var _p = Instantiate(_clickPrefab);
			_p.Stop();

			_p.gameObject.SetActive(false);
			Util.SetParentPreservingLocalTransform(_p.transform, transform);

			particlePool.Add(_p);
		}
	}


	private void Update() {
		if(Input.touchCount > 0) {
			var t = Input.touches[0];
			switch(t.phase) {
			case TouchPhase.Began:
				ShowClickParticle(t.position);
				dragStartDtm = DateTime.UtcNow;
				break;
			case TouchPhase.Moved:
				if(isDragging) {
					ShowDragParticle(t.position);
				} else {
					// A move counts as a drag only once at least 0.05 seconds have passed since
					// the touch began. Earlier moves draw nothing.
					if((DateTime.UtcNow - dragStartDtm).TotalSeconds >= 0.05f) {
						isDragging = true;
						ShowDragParticle(t.position);
					}
				}
				break;
			case TouchPhase.Ended:
				if(isDragging && dragParticle != null) {
					dragParticle.Stop();
					Destroy(dragParticle.gameObject, DRAG_EFFECT_DESTROY_SECS);
					dragParticle = null;
				}
				isDragging = false;
				break;
			}
		}

		/* remove finished particle */
		for(int i = runningParticles.Count - 1; i >= 0; --i) {
			// Walks backwards so that RemoveAt does not shift an unvisited element into the
			// current index.
			if(!runningParticles[i].IsAlive()) {
				var root = runningParticles[i];
				runningParticles.RemoveAt(i);

				root.gameObject.SetActive(false);

				particlePool.Add(root);
			}
		}
	}

	private ParticleSystem GetClickParticle() {
		ParticleSystem ret = null;

		if(particlePool.Count > 0) {
			ret = particlePool[0];
			particlePool.RemoveAt(0);
		} else {
			// With the pool empty, the oldest running burst is taken over and restarted at the new
			// spot. Every instance sits in one of the two lists, so this list is non-empty here.
			ret = runningParticles[0];
			runningParticles.RemoveAt(0);
		}
		ret.gameObject.SetActive(true);
		ret.Stop();

		return ret;
	}

	private void ShowClickParticle(Vector3 pos) {
		var particle = GetClickParticle();
		// The cast to Vector2 drops the z value, so the effect is placed at world z=0.
		var position = (Vector2)Camera.main.ScreenToWorldPoint(pos);
		particle.transform.position = position;

		runningParticles.Add(particle);

		particle.Play(true);
	}
	private void ShowDragParticle(Vector3 pos) {
		if(dragParticle == null) {
			dragParticle = Instantiate(_dragPrefab);
			Util.SetParentPreservingLocalTransform(dragParticle.transform, transform);
			dragParticle.Stop();
		}

		var position = (Vector2)Camera.main.ScreenToWorldPoint(pos);
		dragParticle.transform.position = position;
		if(dragParticle.isStopped) dragParticle.Play();
	}
}
