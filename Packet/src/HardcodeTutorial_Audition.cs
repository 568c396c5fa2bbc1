/*
 * Declares the Audition tutorial, which has no phases of its own; its definition is found by its
 * type name.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class HardcodeTutorial
{
    public class Audition : TutorialBase
    {
    }
}
