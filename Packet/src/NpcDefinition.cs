/*
 * Holds NPC job, action, directing and animation data. For one character, NpcActionPrototype walks
 * its actions, checks each one's directing entry for that character's visibility, and loads
 * animation clips from asset bundles into a keyed map. NpcBgRectAndBlurPrototype turns a pixel
 * rectangle into a normalized UV rect.
 */
using System.Collections.Generic;
using UnityEngine;

public class JobPrototype {
    public string bg;

    public List<string> subTitles;
}

public class NpcPrototype {
    public string job;
}

public class NpcActionEnumPrototype {
    public string chr1;
    public string chr2;
    public int speaker;
    public string directing;
    public string effect;
    public string ani1;
    public string ani2;
    public string txt;
}

public class NpcActionDirectingCharacterPrototype {
    public bool vis;

    public float x;
    public float y;
    public float z;

    public float aR;
    public float my;
}

public class NpcActionDirectingCamPrototype {
    public float x;
    public float y;
    public float z;
    public float fov;
    public float tH;
    public float tW;
    public float ar;
    public int tgt;
}


public class NpcActionDirectingPrototype {
    public NpcActionDirectingCharacterPrototype chr1;
    public NpcActionDirectingCharacterPrototype chr2;
    public NpcActionDirectingCamPrototype cam;
}

public class NpcActionPrototype {
    public List<NpcActionEnumPrototype> actions;

    /// <summary>
    /// Collects the clips for chrKey across all actions. Keys are actionKeyPrefix plus a running
    /// counter, so a prefix "a" yields "a0", "a1" and so on, in action order.
    /// </summary>
    public void GetAnimSequence(out List<AnimationClip> idleClips, out Dictionary<string, EmotionAnimationClipInfo> emotionAnimationClipMap, string actionKeyPrefix, string chrKey) {
        emotionAnimationClipMap = new Dictionary<string, EmotionAnimationClipInfo>();
        idleClips = null;

        int count = 0; // emotionAnimationClipMap 의 키 뒤에 붙는 clip index.
        for (int i = 0; i < actions.Count; ++i) {
            NpcActionDirectingPrototype directing = Def.npcDefinition.npcActionDirecting[actions[i].directing];

            int whichChrKey = 0;
            // Actions that do not involve chrKey are skipped, and so are actions whose directing
            // hides that character.
            if (actions[i].chr1 == chrKey)
                whichChrKey = 1;
            else if (actions[i].chr2 == chrKey)
                whichChrKey = 2;
            else
                continue;
            if (whichChrKey == 1 && !directing.chr1.vis)
                continue;
            if (whichChrKey == 2 && !directing.chr2.vis)
                continue;

            string aniKey = (whichChrKey == 1) ? actions[i].ani1 : actions[i].ani2;
            NpcAniPrototype curAni = Def.npcDefinition.npcAnis[aniKey];

            // rnd loads one clip holder chosen at random from curAni.ani. The sequence and loop
            // types load every entry in order. Other types add nothing.
            switch (curAni.type) {
                case NpcAniSeqType.rnd:
                    // curAni.ani에서 하나 뽑아서 사용.
                    AnimationClipHolder rndClipHolder = ABManager.LoadAsset<AnimationClipHolder>(ExtensionMethods.GetRandom(curAni.ani) + ".fbx");
                    emotionAnimationClipMap.Add(actionKeyPrefix + count, new EmotionAnimationClipInfo() { clips = rndClipHolder.animationClips });
                    ++count;
                    break;
                case NpcAniSeqType.seq:
                case NpcAniSeqType.loop:
                case NpcAniSeqType.rndLoop:
                case NpcAniSeqType.rndLoop1:
                    for (int j = 0; j < curAni.ani.Count; ++j) {
                        AnimationClipHolder seqClipHolder = ABManager.LoadAsset<AnimationClipHolder>(curAni.ani[j] + ".fbx");
                        emotionAnimationClipMap.Add(actionKeyPrefix + count, new EmotionAnimationClipInfo() { clips = seqClipHolder.animationClips });
                        ++count;
                    }
                    break;
            }
        }

        // for now. default npc idle.
        idleClips = ABManager.LoadAsset<AnimationClipHolder>("a_stand08.fbx").animationClips;
    }
}

public class NpcBgRectAndBlurPrototype {
    public List<int> rect;
    public int blur;

    public Rect GetUvRect() {
        // rect is x, y, width, height in a 1024-pixel space, and y is flipped for a bottom-left
        // origin. For 0, 0, 512, 256 the result is x 0, y 768/1024 = 0.75, width 0.5, height 0.25.
        return new Rect(rect[0] / (float)1024, (1024 - rect[1] - rect[3]) / (float)1024, rect[2] / (float)1024, rect[3] / (float)1024);
    }
}
