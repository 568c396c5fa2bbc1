// in the order of ShaderTypeHelper.shaderTypeNames
public enum ShaderType
{
	/// <summary>
	/// Values stand for positions in ShaderTypeHelper.shaderTypeNames. Inserting or reordering a
	/// member shifts every later one.
	/// </summary>
	Opaque,
	AlphaBlend,
	AlphaTest,
	Face,
	AlphaBlendFace,
	AlphaBlendMask,
}
