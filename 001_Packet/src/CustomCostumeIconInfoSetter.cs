public abstract class CustomCostumeIconInfoSetter {

}
