/*
 * Tracks temporary render textures by the renderer, material and texture property that use them,
 * and releases a texture once it has no entries left. Get borrows a texture and records a
 * timestamped placeholder for it. SetTextureEx binds a texture and prunes the entries it replaces,
 * while OnDestroyAvatar prunes the entries of renderers under a given avatar. Both pruning passes
 * also drop placeholders older than five seconds and entries whose renderer is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RenderTexturePool
{
	/// <summary>
	/// Maps each borrowed texture to the list of its uses.
	/// </summary>
	private static DicList<RenderTexture, PoolElem> pool = new DicList<RenderTexture, PoolElem>();
	private static int totalTextureCount = 0;

	public class PoolElem
	{
		public Renderer renderer;
		public Material material;
		public string propertyName;
		public float createdTime = float.MinValue;

		public PoolElem()
		{
			createdTime = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// createdTime keeps float.MinValue here, so entries built this way never count as just
		/// created.
		/// </summary>
		public PoolElem(Renderer renderer, Material material, string propertyName)
		{
			this.renderer = renderer;
			this.material = material;
			this.propertyName = propertyName;
		}

		public bool IsJustCreated()
		{
			// Only placeholders from the parameterless constructor have a positive time.
			return createdTime > 0;
		}
	}


	public static RenderTexture Get( int width, int height )
	{
		const int depthBuffer = 0;
		RenderTexture temp = RenderTexture.GetTemporary(width, height, depthBuffer);
		if( !temp.IsCreated() )
		{
			// Mip settings are applied only before the texture is created, since a created render
			// texture can't change them.
			temp.autoGenerateMips = true;
			temp.useMipMap = true;
		}
		temp.filterMode = FilterMode.Trilinear;
		temp.wrapMode = TextureWrapMode.Clamp;
		// A negative bias picks finer mip levels, which sharpens sampling.
		temp.mipMapBias = -0.5f;

		pool.Add( temp, new PoolElem() );

		totalTextureCount++;
		Log( "Get" );

		return temp;
	}

	private static void Log(string caption)
	{
	}

	/** Material에 RenderTexture을 덮어써 오버라이트 재고가 쌓이지 않는지 체크한다 */
	public static void SetTextureEx( this Material material, string propertyName, Texture texture, Renderer renderer )
	{
		material.SetTexture( propertyName, texture );

		RenderTexture rt = texture as RenderTexture;
		if( rt != null )
		{
			List<RenderTexture> poolRemoveList = new List<RenderTexture>();
			foreach( var pair in pool )
			{
				List<PoolElem> eList = pair.Value;
				for( int i = eList.Count - 1; i >= 0; i-- )
				{
					PoolElem el = eList[i];
					
					// Placeholders that are never bound expire five seconds after Get.
					if(el.IsJustCreated())
					{
						if( Time.realtimeSinceStartup - el.createdTime > 5 )
						{
						    eList.RemoveAt( i );
						}
					}
					else if( el.renderer == null )
					{
						eList.RemoveAt( i );
					}
					else if( el.material == material && el.renderer == renderer && el.propertyName == propertyName &&
					         pair.Key != rt )
					{
						// The same material slot on the same renderer now holds another texture,
						// so this use ends.
						eList.RemoveAt( i );
					}
				}

				// The texture being bound is kept even when its list is empty.
				if( eList.Count == 0 && pair.Key != rt )
				{
					poolRemoveList.Add( pair.Key );
				}
			}

			for( int i = 0; i < poolRemoveList.Count; i++ )
			{
				totalTextureCount--;
				Log( "Release" );
				pool.Remove( poolRemoveList[i] );
				RenderTexture.ReleaseTemporary( poolRemoveList[i] );
			}

			// If rt's only entry is its own placeholder, the placeholder is dropped so the real
			// binding replaces it. Example: Get returns A, and binding A to _MainTex of m on r
			// leaves one entry for A; binding B to the same slot later removes that entry and
			// releases A.
			List<PoolElem> targetPool = pool.GetSafe(rt);
			if(targetPool != null && targetPool.Count == 1 && targetPool[0].IsJustCreated())
			{
				targetPool.Clear();
			}
			pool.Add( rt, new PoolElem( renderer, material, propertyName ) );
		}
	}

	public static void OnDestroyAvatar(LayeredAvatar avatar)
	{
		Dictionary<Renderer, bool> aliveRenderMap = new Dictionary<Renderer, bool>();
		// Includes inactive children, so hidden renderers of the avatar are pruned too.
		foreach (Renderer renderer in avatar.GetComponentsInChildren<Renderer>(true))
		{
			aliveRenderMap[renderer] = true;
		}

		List<RenderTexture> poolRemoveList = new List<RenderTexture>();
		foreach (var pair in pool)
		{
			List<PoolElem> eList = pair.Value;
			for (int i = eList.Count - 1; i >= 0; i--)
			{
				PoolElem el = eList[i];

				if(el.IsJustCreated())
				{
					if (Time.realtimeSinceStartup - el.createdTime > 5)
					{
						eList.RemoveAt( i );
					}
				}
				else if (el.renderer == null)
				{
					eList.RemoveAt(i);
				}
				else if (aliveRenderMap.ContainsKey(el.renderer))
				{
					eList.RemoveAt(i);
				}

				if (eList.Count == 0)
				{
					poolRemoveList.Add(pair.Key);
				}
			}
		}

		for (int i = 0; i < poolRemoveList.Count; i++)
		{
			totalTextureCount--;
			pool.Remove(poolRemoveList[i]);
			RenderTexture.ReleaseTemporary(poolRemoveList[i]);
		}

		Log( "Release by Destroy avatar -----------------------------------------------" );
	}
}
