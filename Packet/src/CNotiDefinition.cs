/*
 * Maps each notification type to its tutorial notice texts.
 */
using System.Collections.Generic;

public class CNotiDefinition {
    public class TutorialNotiPrototype {
        public string preTID;
        public string tutorialNoti;
        public string guideNoti;
    }

    public Dictionary<NotiType, TutorialNotiPrototype> tutorial;
}
