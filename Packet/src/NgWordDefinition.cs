using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Lookup tree: first character, then word length, then set of lowercase words.
/// </summary>
public class MyDic : Dictionary<char, Dictionary<int, Dictionary<string, bool>>> { }

public class CNgWordDefinition : IDef {
    public class CNgWord {
        public List<string> partial;
        public List<string> full;
    }

    private struct FilterResult
    {
        public bool hasNgWord;
        public string cleanWord;

        public FilterResult(bool hasNgWord = false, string cleanWord = null) {
            this.hasNgWord = hasNgWord;
            this.cleanWord = cleanWord;
        }
    }

    // if needToStop == true 이면 이 결과를 반환 한 벤더 코드가 소속 된 start loop 의 중단과 pos 를 증분 조정한다.
    private struct NeedToFinishResult
    {
        public bool needToStop;
        public StringBuilder sb;
        public int pos;
        public bool hasInvalidBoundary;

        public NeedToFinishResult(bool needToStop, StringBuilder sb, int pos, bool hasInvalidBoundary = true) {
            this.needToStop = needToStop;
            this.sb = sb;
            this.pos = pos;
            this.hasInvalidBoundary = hasInvalidBoundary;
        }
    }

    public string nameableCharacters;
    public CNgWord ngWordBan;
    public CNgWord ngWordReserved;

    private char[] delimitterChars = { ' ', '!' };
    private char cleanChar = '*';
    private int matchUnit = 1;

    private Dictionary<char, bool> nameableCharactersHashTable;
    private MyDic banPartialDict;
    private MyDic banFullDict;
    private MyDic reservedPartialDict;
    private MyDic reservedFullDict;

    /// <summary>
    /// A null or empty list gives an empty tree. Empty words are skipped, words are lowercased to
    /// match Filter, and duplicates are dropped.
    /// </summary>
    private MyDic initNgWordDict(List<string> words) {
        var rt = new MyDic();
        var charKeyDict = new MyDic();

        if (words.IsNullOrEmpty())
            return charKeyDict;

        // chracter 단위 dict ( start idx 가 character 인 item (부울 제외) 들 계층화), 길이 단위 dict ( start idx 가 character 인 상기 계층화 item 그룹을 전체 문자열 길이에 대하여 계층화), 전체 문자열 (start idx 가 character 인 상기 계층화 item 그룹을 전체 문자열 길이에 대하여 부울값으로 계층화) "총 3개" 의 인덱스 키.
        foreach (var word in words) {
            if (word.IsNullOrEmpty())
                continue;
            string lowerCaseWold = word.ToLower();

            // idx 0 은 항상 있으므로 접근하지 않는다. 그리고 항상 문자열 처음부터 start index 로 한다.
            char charKey = lowerCaseWold[0];
            Dictionary<int, Dictionary<string, bool>> lenKeyDict;
            Dictionary<string, bool> wordLookup;

            // 전체 dict 이 charKey key 로 계층화.
            if (!charKeyDict.ContainsKey(charKey))
                charKeyDict.Add(charKey, new Dictionary<int, Dictionary<string, bool>>());

            // 전체 dict 을 charKey key 로 계층화 하여 그 dict 을 out parameter lenKeyDict 에 assign.
            if (charKeyDict.TryGetValue(charKey, out lenKeyDict)) {
                // 전체 dict 의 charKey로 계층화 된 dict 을 문자열 길이 key 로 계층화.
                int wordLen = lowerCaseWold.Length;
                if (!lenKeyDict.ContainsKey(wordLen))
                    lenKeyDict.Add(wordLen, new Dictionary<string, bool>());
                // 계층화 한 그 dict 을 문자열로 계층화하여 그 dict 을 out parameter wordLookup 에 assign.
                if (lenKeyDict.TryGetValue(wordLen, out wordLookup)) {
                    try {
                        wordLookup.Add(lowerCaseWold, true);
                    } catch (ArgumentException) {
                        // 중복 된 단어는 무시한다.
                    }
                }
            }
        }

        // 길이 계층 dict 의 키로 문자열 길이가 큰 것 부터 변경.
        foreach (var item in charKeyDict.Keys) {
            Dictionary<int, Dictionary<string, bool>> curLenKeyDict;
            charKeyDict.TryGetValue(item, out curLenKeyDict);

            // Sort followed by Reverse gives descending lengths, for example 5, 3, 2.
            int[] orderedKeys = new int[curLenKeyDict.Keys.Count];
            curLenKeyDict.Keys.CopyTo(orderedKeys, 0);
            Array.Sort(orderedKeys);
            Array.Reverse(orderedKeys);

            var lenKeyDict = new Dictionary<int, Dictionary<string, bool>>();
            foreach (var lenKey in orderedKeys) {
                Dictionary<string, bool> wordLookupDict;
                curLenKeyDict.TryGetValue(lenKey, out wordLookupDict);

                lenKeyDict.Add(lenKey, wordLookupDict);
            }
            rt.Add(item, lenKeyDict);
        }

        return rt;
    }

    /// <summary>
    /// nameableCharacters, ngWordBan and ngWordReserved must be set before this runs. The lookups
    /// must be rebuilt if those lists change.
    /// </summary>
    public void OnCreate() {
        nameableCharactersHashTable = new Dictionary<char, bool>();
        for (int i = 0; i < nameableCharacters.Length; ++i)
            nameableCharactersHashTable[nameableCharacters[i]] = true;

        banPartialDict = initNgWordDict(ngWordBan.partial);
        banFullDict = initNgWordDict(ngWordBan.full);
        reservedPartialDict = initNgWordDict(ngWordReserved.partial);
        reservedFullDict = initNgWordDict(ngWordReserved.full);
    }

    /// <summary>
    /// Every character must appear in nameableCharacters. An empty name returns false.
    /// </summary>
    public bool HasUnnameableCharacter(string name) {
        for (int i = 0; i < name.Length; ++i) {
            if (!nameableCharactersHashTable.ContainsKey(name[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks both ban and reserved words. The callback stops at the first hit, so only the boolean
    /// result is meaningful.
    /// </summary>
    public bool HasNgWordInNickname(string input) {
        return Filter(input, new MyDic[] {
                banPartialDict,
                reservedPartialDict
            },
            new MyDic[] {
                banFullDict,
                reservedFullDict
            },
            (needle, sb, pos) => {
                return new NeedToFinishResult(true, sb, pos);
            }
        ).hasNgWord;
    }

    /// <summary>
    /// Only ban words are checked. Each hit is replaced in the original-case builder by '*' of the
    /// same length.
    /// </summary>
    public string CleanNgWordInChat(string input) {
        // 전체 문자열 길이 안에서 charKey 의 부분문자열 lookupTable 이 발견되면 그 table 에서 long key 와 부분문자열 비교. hit 부터는 새로 길이 계산하지 않는다.
        return Filter(input, new MyDic[] {
                banPartialDict
            },
            new MyDic[] {
                banFullDict
            },
            (needle, sb, pos) => {
                int lenOfNeedle = needle.Length;
                for (int i = 0; i < lenOfNeedle; ++i)
                    sb[pos + i] = cleanChar;

                // for 문에서 1 이 더해지므로 -1 로 계산.
                pos += (lenOfNeedle - 1);

                // cleanChar 는 delimiter 가 아니므로 full 체크 적용.
                return new NeedToFinishResult(false, sb, pos);
            }
        ).cleanWord;
    }

    private FilterResult Filter(string input, MyDic[] partialDicts, MyDic[] fullDict, Func<string, StringBuilder, int, NeedToFinishResult> doINeedToFinish) {
        string incremental = input.ToLower();

        // 전체 길이는 incremental 이나 정정 결과는 원래 문자열이 나가야 하므로 이를 담을 sb 를 별도로 사용.
        StringBuilder influStr = new StringBuilder(input);
        // With matchUnit 1, every index is tried as a word start.
        for (int i = 0; i < (incremental.Length - (matchUnit - 1)); ++i) {
            // 비단어 비교에 대해서도 state 처리하므로 if 몇개로 공유시키지 않고, loop 명령문 자체에 의존하게 하여 코드 통일성 확보.
            while (true) {
                char rightmostAlphabet = incremental[i];
                // Partial words match anywhere, so the right-boundary check always passes.
                NeedToFinishResult verdict = CompareWithDict(incremental, rightmostAlphabet, influStr, i, partialDicts, doINeedToFinish, boundary => true);
                if (verdict.needToStop)
                    return new FilterResult(true, null);

                // FullDict 은 긴 문구 중간 비교에 대한 check 로 하지 않는다. 긴 부분 문구의 경계에 왼쪽과 오른쪽 (for right, left per alphabet) delimitter 가 공유되므로 이 delimitter 이후의 문구 비교는 yield 가 나지 않는다.

                // delimitter 검사.
                char alphabetBeforeRightmost = ' ';
                // Full words are checked only at the start of the string or right after a space or
                // '!'.
                if (i > 0)
                    alphabetBeforeRightmost = incremental[i - 1];
                int preCharFoundIdx = Array.FindIndex(delimitterChars, x => x == alphabetBeforeRightmost);

                // lookup table 검사
                if (preCharFoundIdx > -1) {
                    // Full words also need a delimiter, or the end of the string, right after
                    // them. Example: in "foo bar", "foo" at 0 passes because index 3 is a space,
                    // but in "food", index 3 is 'd' and it is rejected.
                    verdict = CompareWithDict(incremental, rightmostAlphabet, influStr, i, fullDict, doINeedToFinish, boundary => {
                        // boundary 는 needle 바로 다음 idx. 문자열 끝을 넘어서면 체크할 필요 없이 충족.
                        int boundaryMax = Mathf.Min(incremental.Length - 1, boundary);
                        // The clamp keeps the index in range. When boundary is past the end,
                        // boundaryMax differs from boundary and the check passes.
                        char alphabetAfterBoundaryMax = incremental[boundaryMax];

                        if (Array.FindIndex(delimitterChars, x => x == alphabetAfterBoundaryMax) < 0) {
                            if (boundaryMax == boundary)
                                return false;
                        }

                        return true;
                    });

                    if (verdict.needToStop)
                        return new FilterResult(true, null);

                    // Only the full-dictionary verdict moves i. A partial hit edits the same
                    // StringBuilder in place, and the scan moves on by one index.
                    influStr = verdict.sb;
                    i = verdict.pos;
                }
                break;
            }
        }

        return new FilterResult(false, influStr.ToString());
    }

    /// <summary>
    /// Tries dictionaries in order and returns the callback result for the first match. With no
    /// match, it returns pos unchanged and needToStop false.
    /// </summary>
    private NeedToFinishResult CompareWithDict(string incremental, char key, StringBuilder sb, int pos, MyDic[] mainDicts, Func<string, StringBuilder, int, NeedToFinishResult> doINeedToFinish, Func<int, bool> CheckRightBoundary) {
        NeedToFinishResult rt = new NeedToFinishResult(false, sb, pos);

        for (int i = 0; i < mainDicts.Length; ++i) {
            Dictionary<int, Dictionary<string, bool>> lenKeyDict;
            MyDic dict = mainDicts[i];

            if (dict.TryGetValue(key, out lenKeyDict)) {
                foreach (int needleLen in lenKeyDict.Keys) {
                    int boundary = pos + needleLen;

                    // boundary equal to Length is allowed, because then the needle ends on the
                    // last character.
                    if (boundary > incremental.Length)
                        continue;

                    if (!CheckRightBoundary(boundary))
                        continue;

                    string needle = incremental.Substring(pos, needleLen);
                    Dictionary<string, bool> curNgWordDict;
                    lenKeyDict.TryGetValue(needleLen, out curNgWordDict);

                    if (curNgWordDict.ContainsKey(needle)) {
                        // The first hit is returned at once, and the remaining lengths and
                        // dictionaries are not checked for this position.
                        NeedToFinishResult? newRt = doINeedToFinish(needle, sb, pos);
                        return newRt.Value;
                    }
                }
            }
        }
        return rt;
    }
}
