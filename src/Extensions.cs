/// <summary>
/// Small helpers on built-in types.
/// </summary>
public static class Extensions
{
    public static bool Contains(this int[] array, int value)
    {
        // A null array contains nothing.
        if (array == null)
        {
            return false;
        }

        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == value)
            {
                return true;
            }
        }
        return false;
    }
}
