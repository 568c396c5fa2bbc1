/*
 * Maps each int index to a bool, held under recvIdx.
 */
using System.Collections.Generic;

public struct KakaoInviteInfo
{
	public Dictionary<int, bool> recvIdx;
}
