public class ClsBonusPrototype
{
}
