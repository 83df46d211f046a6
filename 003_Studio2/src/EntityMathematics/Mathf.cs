namespace EntityMathematics
{
    /// <summary>Scalar helpers of the entity maths library.</summary>
    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }
}
