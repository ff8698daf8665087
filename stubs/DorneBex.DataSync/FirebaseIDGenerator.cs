// Stands in for DorneBex.DataSync.FirebaseIDGenerator (the maker's data sync library): push ids that sort by the time they were made.
using System.Security.Cryptography;

namespace DorneBex.DataSync;

public static class FirebaseIDGenerator
{
    private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
    private static readonly int[] LastRandomChars = new int[12];
    private static readonly object Lock = new();
    private static long _lastPushTime;

    /// <summary>
    /// 20 characters: 8 of the time in milliseconds, then 12 random ones, raised by one within the same millisecond so ids stay ordered.
    /// </summary>
    public static string GenerateID()
    {
        lock (Lock)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var duplicateTime = now == _lastPushTime;
            _lastPushTime = now;

            var id = new char[20];
            for (var i = 7; i >= 0; i--)
            {
                id[i] = PushChars[(int)(now % 64)];
                now /= 64;
            }

            if (!duplicateTime)
            {
                for (var i = 0; i < 12; i++)
                {
                    LastRandomChars[i] = RandomNumberGenerator.GetInt32(64);
                }
            }
            else
            {
                var i = 11;
                for (; i >= 0 && LastRandomChars[i] == 63; i--)
                {
                    LastRandomChars[i] = 0;
                }

                if (i >= 0)
                {
                    LastRandomChars[i]++;
                }
            }

            for (var i = 0; i < 12; i++)
            {
                id[8 + i] = PushChars[LastRandomChars[i]];
            }

            return new string(id);
        }
    }
}
