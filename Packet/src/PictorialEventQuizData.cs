using System;
using System.Collections.Generic;

/// <summary>
/// A pictorial quiz entry: its time, its topic and its pictorials.
/// </summary>
public class PictorialEventQuizData
{
	public DateTime dt;
	public string topic;
	public List<PictorialUrlInfo> pInfos;
}
