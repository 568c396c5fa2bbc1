/// <summary>
/// Empty abstract base for the costume icon camera and pose info classes.
/// </summary>
public abstract class CustomCostumeIconInfoSetter {

}
