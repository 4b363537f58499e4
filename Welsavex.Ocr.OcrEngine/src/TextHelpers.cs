using System;

/// <summary>
/// Text helpers RotationPipeline reaches through the global namespace.
/// </summary>
internal static class TextHelpers
{
    internal static int GetLength<T>(T word, int keyA, int keyB) where T : class
    {
        // A key XOR of 36 reads the word's length, the number compared with the minimum word length.
        switch ((keyA ^ keyB) - 36)
        {
            case 0:
                return ((string)(object)word).Length;
            default:
                return 0;
        }
    }

    internal static void LogMessage<T, TP, TC>(TC format, T first, TP second, char keyA, int keyB) where TC : class
    {
        switch ((keyA ^ keyB) - 75)
        {
            case 0:
                Console.WriteLine((string)(object)format, first, second);
                break;
        }
    }
}
