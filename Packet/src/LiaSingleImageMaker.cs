/*
 * Builds a Lia component on a new GameObject from a LiaJson description and adds one child object
 * per layer. Initialize sets up the per-build fields and collects the palettes and the reference
 * layer. One of two create paths then builds the layer children, either from atlas fragments per
 * submesh or from one shared provided mesh with per-layer UVs. Finalize hands the gathered counts,
 * palettes and reference data to the Lia component. Layer planes are placed along z by layer
 * index. Because coloredPartCount is counted while planes are built, Finalize has to run last.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

/** @ingroup Lia
    LiaJson으로 Lia를 만드는 클래스 */
public class LiaSingleImageMaker
{
	private const int avatarLayer = 31;

	private string path;
	private int width;
	private int height;
	private int layerCount;
	/// <summary>
	/// Counts image layers that have no palette and whose blend mode is not InverseMask; it is
	/// incremented in CreateImageLayerPlane and passed on in Finalize.
	/// </summary>
	private int coloredPartCount;
	private List<Texture2D> palette;
	private List<int> palettePixelCount;
	/// <summary>
	/// Holds the palette index for each layer index, or -1 for layers without a palette.
	/// </summary>
	private List<int> paletteIdxByLayerIdx;
	private bool makePlaneForRefLayer;
	private string refName;
	/// <summary>
	/// Stays -1 when no layer is a reference layer.
	/// </summary>
	private int refLayerIdx = -1;
	private string belong;

	private GameObject liaPrefab;
	private Lia liaComponent;
	
	public LiaSingleImageMaker()
	{
	}

	/** 일반적인 Lia 생성. 레퍼런스 레이어를 만들지 않는 옵션(기본값)을 사용한다고 확신할 수 없는 경우에는 사용하지 않는 것이 좋다.
	@param makePlaneForRefLayer Lia 상태에 따라 Renderer.enabled를 정하는 대신, 이 옵션이 켜지면 없는 레퍼런스 레이어를 강제로 투명한 레이어로 생성해서 이 값으로 Enabled 상태를 조정한다. */
	public Lia CreateNormalImageLia( string path, LiaJson liaJson, bool makePlaneForRefLayer = false )
	{
		Initialize( path, liaJson );
		// Set after Initialize and before the loop, since CreateNormalLayerPlane reads it for each
		// layer.
		this.makePlaneForRefLayer = makePlaneForRefLayer;

		for( int i = 0; i < liaJson.layers.Count; ++i )
		{
			GameObject go = CreateNormalLayerPlane( i, liaJson.layers[i] );
			// Image layers with no submeshes yield null and get no child object.
			if( go != null )
			{
				// The root is a fresh object at the origin, so the z position set on the plane is
				// kept when it is reparented.
				go.transform.parent = liaPrefab.transform;
			}
		}

		// Runs after every layer is built because coloredPartCount is only complete then.
		return Finalize( liaJson.shader, liaJson.morphs);
	}

	/** PolygonProvider로부터 얻어오는 폴리곤과, 미리 잘라진 png들로 만든 Lia */
	public Lia CreatePolygonProvidedImageLia( string path, LiaJson liaJson, Mesh mesh )
	{
		Initialize( path, liaJson );

		for( int i = 0; i < liaJson.simpleLayers.Count; ++i )
		{
			// Each simple layer reuses the same provided mesh geometry; only the UVs are remapped
			// per layer.
			CreatePolygonProvidedLayerPlane( i, liaJson.simpleLayers[i], mesh ).transform.parent = liaPrefab.transform;
		}

		return Finalize();
	}

	/** 생성에 필요한 필드 초기화 */
	private void Initialize( string path, LiaJson liaJson )
	{
		liaPrefab = new GameObject();
		liaPrefab.layer = avatarLayer;
        liaComponent = liaPrefab.AddComponent<Lia>();

		this.path = path;
		width = liaJson.w;
		height = liaJson.h;
		layerCount = liaJson.GetLayerCount();
		belong = liaJson.belong;
		liaComponent.blockEyeLookAt = liaJson.blockEyeLookAt;
		palette = new List<Texture2D>();
		palettePixelCount = new List<int>();
		paletteIdxByLayerIdx = new List<int>();
		// Filled to layerCount entries of -1 first, so layers without a palette keep -1.
		Util.EnsureArraySize( paletteIdxByLayerIdx, layerCount, false, -1 );

		for( int i = 0; i < layerCount; ++i )
		{
			LiaLayerBase layer = liaJson.GetLayer( i );

			// 팔레트가 없는 파츠 보정
			if( layer.HasPalette() )
			{
				int pi = layer.GetPaletteIndex();
				// Both palette lists are grown to at least pi + 1 entries before writing at pi, so
				// palette indices can arrive in any order.
				Util.EnsureArraySize( palette, pi + 1, false, null );
				Util.EnsureArraySize( palettePixelCount, pi + 1, false, 0 );
				palette[pi] = FindPalette( layer.GetPaletteName() );
				palettePixelCount[pi] = layer.GetPalettePixelCount();
				paletteIdxByLayerIdx[i] = layer.pi;
			}

			if( layer.IsRefLayer() )
			{
				// If several layers are reference layers, the last one wins.
				refName = layer.@ref;
				refLayerIdx = i;
			}
		}
	}

	private Texture2D FindPalette(string paletteName)
	{
		return Singleton<LiaPaletteManager>.instance.Get(paletteName);
	}

	private Texture2D FindTexture( string assetName )
	{
		string fileName = assetName + ".png";
		string bundleName = ABManager.FindAssetBundleNameForAvatarTexture( fileName );
		return ABManager.LoadAsset(bundleName, fileName) as Texture2D;
	}

	private Lia Finalize(ShaderInfo shaderInfo = null, List<MorphInfo> morphInfos = null)
	{
		liaComponent.SetInfo( width, height, layerCount, coloredPartCount, palette, palettePixelCount, paletteIdxByLayerIdx, refName, refLayerIdx, belong );

		if (shaderInfo != null)
		{
			// The gloss texture is loaded only when the shader info names one.
			liaComponent.SetShaderInfo(shaderInfo, shaderInfo.gloss == null ? null : FindTexture(shaderInfo.gloss));
		}
		
		if (morphInfos != null)
		{
			liaComponent.SetMorphInfo(morphInfos);
		}

		return liaComponent;
	}

	/** 폴리곤 정보를 PolygonProvider로부터 받아와서 생성 */
	private GameObject CreatePolygonProvidedLayerPlane( int layerIdx, LiaSimpleLayer layer, Mesh providedMesh )
	{
		float z = Lia.GetZForLayerIndex( layerIdx );
		string layerName = layerIdx.ToString();
		// Layer 3 with palette index 2 gives 3p2, and layer 3 without a palette gives 3c; the
		// plane itself is named just 3.
		string objName = layerName + ( layer.p != null ? "p" + layer.pi : "c" );

		// Texture와 Material 생성
		Texture2D texture = FindTexture( layer.img );
		// The alpha texture is loaded only when imga is non-empty, and its presence selects the _a
		// shader variant.
		Texture2D alphaTexture = layer.imga.IsNullOrEmpty() ? null : FindTexture( layer.imga );
		Material material = CreateMaterial(layer, texture, alphaTexture);
		material.name = objName;
		
		// Mesh 생성
		Mesh mesh = new Mesh();
		// A new Mesh is built so the remapped UVs leave the provided mesh untouched; its vertices
		// and triangles are copied over.
		mesh.vertices = providedMesh.vertices;
		mesh.uv = TranslateUV(providedMesh.uv, layer);
		mesh.triangles = providedMesh.triangles;
		mesh.name = objName;
		
		// Plane 생성
		GameObject result = CreatePlane( layerName, material, mesh, z );
		return result;
	}

	/** 기본 방법으로 생성. refLayer용 평면, 이미지 레이어 평면, 빈 레이어 중 하나를 만든다. */
	private GameObject CreateNormalLayerPlane( int layerIdx, LiaLayer layer )
	{
		// Reference layers get their own transparent quad only when makePlaneForRefLayer is on;
		// otherwise they fall through to the image or empty branches.
		if( layer.IsRefLayer() && makePlaneForRefLayer )
		{
			return CreateRefLayerPlane( layerIdx, layer );
		}
		else
		{
			if( layer.IsImageLayer() )
			{
				return CreateImageLayerPlane(layerIdx, layer, layer.GetSubmeshes());
			}
			// Palette만 가지고 있는 빈 레이어이거나, RefOnly 를 위한 refLayer
			else 
			{
				// Layers holding only a palette, and reference layers without a plane, become
				// empty objects placed at their layer z.
				return CreateEmpty(layerIdx.ToString(), Lia.GetZForLayerIndex(layerIdx));
			}
		}
	}

	private GameObject CreateImageLayerPlane(int layerIdx, LiaLayer layer, List<LiaSubmesh> submeshes)
	{
		if( submeshes == null )
		{
			return null;
		}
		
		List<Vector3> vertList = new List<Vector3>();
		List<Vector2> uvList = new List<Vector2>();
		
		float z = Lia.GetZForLayerIndex( layerIdx );
		string layerName = layerIdx.ToString();
		string objName = layerName + ( layer.p != null ? "p" + layer.pi : "c" );

		if( layer.p == null && layer.blendMode != LiaLayerBlendMode.InverseMask )
		{
			coloredPartCount++;
		}
		
		List<Material> materialList = new List<Material>();
		List<int[]> triangleArrayList = new List<int[]>();
		
		// All submeshes append to one shared vertex and UV list, while each gets its own triangle
		// array and material, so material i draws submesh i.
		for ( int i = 0; i < submeshes.Count; ++i )
		{
			LiaSubmesh submesh = submeshes[i];

			Texture2D texture = FindTexture( submesh.atlas );
			Texture2D alphaTexture = submesh.atlasa.IsNullOrEmpty() ? null : FindTexture( submesh.atlasa );
			List<int> triangles = new List<int>();

			// At least one of the color or alpha atlases must load, since its size is needed to
			// normalise the UVs.
			if( texture == null && alphaTexture == null )
			{
				throw new System.Exception( "텍스처가 없음 : [" + submesh.atlas + "] 또는 [" + submesh.atlasa + "] 가 있어야 함" );
			}
			
			// The color atlas defines the UV size; the alpha atlas is the fallback when no color
			// atlas loads.
			int atlasWidth = texture != null ? texture.width : alphaTexture.width;
			int atlasHeight = texture != null ? texture.height : alphaTexture.height;
			
			MakeVertList(submesh.fragments, atlasWidth, atlasHeight, vertList, uvList, triangles);
			triangleArrayList.Add(triangles.ToArray());

			Material material = CreateMaterial(layer, texture, alphaTexture);
			// A single submesh keeps the plain name such as 3c; several get 3c_0, 3c_1 and so on.
			material.name = submeshes.Count <= 1 ? objName : objName + "_" + i;
			materialList.Add(material);
		}
		
		Mesh mesh = CreateMesh(vertList.ToArray(), uvList.ToArray(), triangleArrayList);
		mesh.name = objName;
		GameObject result = CreatePlane( layerName, materialList.ToArray(), mesh, z );
		return result;
	}

	private GameObject CreateRefLayerPlane(int layerIdx, LiaLayer layer)
	{
		List<Vector3> vertList = new List<Vector3>();
		List<Vector2> uvList = new List<Vector2>();
		List<int> triangles = new List<int>();

		float z = Lia.GetZForLayerIndex( layerIdx - 100 );
		string layerName = layerIdx.ToString();
		string objName = layerName + "r";

		MakeDefaultVertList(vertList, uvList, triangles);

		// No textures are passed, so the material has no main texture; it still gets the palette
		// texture when the layer has a palette.
		Material material = CreateMaterial(layer, null, null);
		material.name = objName;

		Mesh mesh = CreateMesh(vertList.ToArray(), uvList.ToArray(), new List<int[]> { triangles.ToArray() });
		mesh.name = objName;

		GameObject go = CreatePlane( layerName, material, mesh, z );

		return go;
	}

	private GameObject CreatePlane(string name, Material material, Mesh mesh, float z)
	{
		return CreatePlane(name, new Material[] { material }, mesh, z);
	}

	/// <summary>
	/// Probes and shadow receiving are turned off for every plane, and sharedMaterials follows the
	/// submesh order of the mesh.
	/// </summary>
	private GameObject CreatePlane(string name, Material[] materials, Mesh mesh, float z)
	{
		GameObject result = new GameObject(name, typeof(MeshRenderer), typeof(MeshFilter));
		MeshRenderer meshRenderer = result.GetComponent<MeshRenderer>();

		meshRenderer.useLightProbes = false;
		meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
		meshRenderer.receiveShadows = false;

		meshRenderer.sharedMaterials = materials;
		result.GetComponent<MeshFilter>().mesh = mesh;
		result.layer = avatarLayer;
		result.transform.localPosition = new Vector3(0, 0, z);
		return result;
	}

	private GameObject CreateEmpty(string name, float z)
	{
		// The nested initializer sets localPosition on the new object's existing transform.
		return new GameObject( name ) {layer = avatarLayer, transform = { localPosition = new Vector3(0, 0, z) }};
	}

	private Material CreateMaterial(LiaLayerBase layer, Texture2D texture, Texture2D alphaTexture = null)
	{
		// Shader name is Lia/P or Lia/C by palette, then the blend mode name, then _a when an
		// alpha texture is given; an unpaletted InverseMask layer without alpha gives
		// Lia/CInverseMask.
		string shaderName = ( layer.HasPalette() ? "Lia/P" : "Lia/C" ) + layer.blendMode + ( alphaTexture != null ? "_a" : string.Empty );
		// Queue 3000 is Unity's Transparent queue.
		Material material = new Material( Shader.Find( shaderName ) ) {mainTexture = texture, renderQueue = 3000 };

		if (alphaTexture != null)
		{
			material.SetTexture("_AlphaTex", alphaTexture);
		}
		if( layer.HasPalette() )
		{
			// Reads the palette list built in Initialize, so Initialize must run before any
			// material is made.
			material.SetTexture( "_PaletteTex", palette[layer.GetPaletteIndex()] );
		}
		return material;
	}

	private Mesh CreateMesh(Vector3[] vertices, Vector2[] uv, List<int[]> multiTriangles)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		// subMeshCount is set first so SetTriangles can address each submesh index.
		mesh.subMeshCount = multiTriangles.Count;
		for (int i=0; i<multiTriangles.Count; i++)
		{
			mesh.SetTriangles(multiTriangles[i], i);
		}
		return mesh;
	}

	private void MakeDefaultVertList(List<Vector3> vertices, List<Vector2> uv, List<int> triangles)
	{
		// Builds a quad that spans the canvas centred on the origin; a width of 1080 gives 540.
		float wh = width / 2;
		float hh = height / 2;
		int start = vertices.Count;

		vertices.Add(new Vector3(-wh, -hh, 0));
		vertices.Add(new Vector3(+wh, -hh, 0));
		vertices.Add(new Vector3(+wh, +hh, 0));
		vertices.Add(new Vector3(-wh, +hh, 0));

		uv.Add(new Vector2(0, 0));
		uv.Add(new Vector2(1, 0));
		uv.Add(new Vector2(1, 1));
		uv.Add(new Vector2(0, 1));

		// Two triangles (0,1,2) and (0,2,3) cover the quad; start offsets them when vertices
		// already exist.
		triangles.Add(start);
		triangles.Add(start + 1);
		triangles.Add(start + 2);

		triangles.Add(start);
		triangles.Add(start + 2);
		triangles.Add(start + 3);
	}

	private void MakeVertList(List<LiaLayerFragment> fragments, float atlasWidth, float atlasHeight, List<Vector3> vertices, List<Vector2> uv, List<int> triangles)
	{
		float wh = width / 2;
		float hh = height / 2;
		
		// Each fragment is a polygon whose from points lie in the atlas and whose to points lie on
		// the canvas; to needs at least as many points as from.
		for( int fi = 0; fi < fragments.Count; ++fi )
		{
			LiaLayerFragment liaFragment = fragments[fi];
			List<Vector2> from = liaFragment.from;
			List<Vector2> to = liaFragment.to;
			
			int start = vertices.Count;
			for( int vi = 0; vi < from.Count; ++vi )
			{
				Vector2 A = from[vi];
				Vector2 B = to[vi];

				// Canvas y runs down from the top-left, so points are shifted to the centre and y
				// is flipped: with width 100 and height 200, (0,0) becomes (-50,100) and (100,200)
				// becomes (50,-100).
				vertices.Add( new Vector3( B.x - wh, height - B.y - hh, 0 ) );
				// Atlas pixels are normalised and V is flipped: in a 512 by 512 atlas, (128,128)
				// becomes (0.25,0.75).
				uv.Add( new Vector2( A.x / atlasWidth, 1f - A.y / atlasHeight ) );
			}
			
			// Fans triangles from the first vertex; n points give n - 2 triangles, so a quad
			// yields (0,1,2) and (0,2,3), and fewer than three points yield none.
			for( int j = 1; j < from.Count - 1; ++j )
			{
				triangles.Add( start );
				triangles.Add( start + j );
				triangles.Add( start + j + 1 );
			}
		}
	}

	private Vector2[] TranslateUV(Vector2[] uv, LiaSimpleLayer layer)
	{
		// Maps UVs given over the whole canvas into the cropped layer image; top and bottom are
		// flipped because UV y grows upward.
		float left = layer.left / width;
		float right = layer.right / width;
		float top = (1 - layer.top / height);
		float bottom = (1 - layer.bottom / height);

		Vector2[] result = new Vector2[uv.Length];
		for (int i=0; i<uv.Length; i++)
		{
			// If left/width is 0.2 and right/width is 0.6, x = 0.4 becomes (0.4 - 0.2) / 0.4 =
			// 0.5; y is mapped the same way between bottom and top.
			result[i].x = (uv[i].x - left) / (right - left);
			result[i].y = (uv[i].y - bottom) / (top - bottom);
		}
		return result;
	}
}
