// Stand-in for ManicTime's embedded data: numbers built into the host, read by index.
namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EmbeddedData
    {
        // 10, 11, 12: red, green and blue of the default calendar timeline colour
        private static readonly int[] Values = { 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 140, 202, 63 };

        public static int GetInt(int index) => index < Values.Length ? Values[index] : 0;
    }
}
