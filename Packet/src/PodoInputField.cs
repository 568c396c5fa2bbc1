using UnityEngine.UI;

// The text input of the contest chat.
public class PodoInputField : InputField
{
}
