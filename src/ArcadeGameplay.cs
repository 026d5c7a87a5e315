/*
 * Holds a fixed lookup table, keyed by socket number from 1 to 100, of how many sockets of each of
 * four classes must be destroyed before advancing and which guard class, if any, spawns. The
 * static constructor fills the table once, before any member of ArcadeGameplay is first used, and
 * nothing in this class changes it afterwards. Callers read entries by key from the public
 * dictionary, and each value is a SocketData holding the four counts and the guard class.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Being static, it has no instances, so the one table lives for the lifetime of the application
/// domain and every caller shares it.
/// </summary>
public static class ArcadeGameplay
{
	#region Public properties
	/// <summary>
	/// Reading socketData[27], for example, gives countA 1, countB 1, countC 4, countD 1 and
	/// guardClass 2. Only keys 1 through 100 exist, so indexing with 0, a negative number or 101
	/// throws KeyNotFoundException, while TryGetValue returns false. The field is public and not
	/// readonly, so any code can replace the dictionary or change the SocketData objects in it.
	/// Because the values are shared references, such edits show up in every later lookup.
	/// </summary>
	public static Dictionary<int, SocketData> socketData;
	#endregion

	#region Constructors
    /// <summary>
    /// C# runs a static constructor exactly once, before the first access to any static member, so
    /// the dictionary is never null when read through ArcadeGameplay. If anything in the
    /// constructor throws, every later access to the class fails with TypeInitializationException.
    /// For example, repeating a key in the initializer makes Dictionary.Add throw ArgumentException
    /// when the class is first touched, not at the line that reads the table.
    /// </summary>
    static ArcadeGameplay()
    {
        // Keys run from 1 to 100 without gaps. Up to key 10 only class A is required, rising from
        // 1 to 5. Class B first appears at 11, C at 19 and D at 27; A drops to 0 from 51 to 90 and
        // returns at 91, and B is 0 from 71 to 80. The total to destroy mostly grows: key 1 needs
        // 1, key 10 needs 5, key 30 needs 1+2+3+1 = 7, key 60 needs 0+3+3+4 = 10, key 70 needs 12,
        // key 80 falls back to 10, and key 100 needs 3+3+3+10 = 19.
        socketData = new Dictionary<int, SocketData>()
        {
            { 1, new SocketData(
                1,
                0,
                0,
                0,
                0
                ) },
            { 2, new SocketData(
                1,
                0,
                0,
                0,
                0
                ) },
            { 3, new SocketData(
                2,
                0,
                0,
                0,
                1
                ) },
            { 4, new SocketData(
                2,
                0,
                0,
                0,
                0
                ) },
            { 5, new SocketData(
                3,
                0,
                0,
                0,
                0
                ) },
            { 6, new SocketData(
                3,
                0,
                0,
                0,
                1
                ) },
            { 7, new SocketData(
                4,
                0,
                0,
                0,
                0
                ) },
            { 8, new SocketData(
                4,
                0,
                0,
                0,
                0
                ) },
            { 9, new SocketData(
                5,
                0,
                0,
                0,
                1
                ) },
            { 10, new SocketData(
                5,
                0,
                0,
                0,
                0
                ) },
            { 11, new SocketData(
                4,
                1,
                0,
                0,
                0
                ) },
            { 12, new SocketData(
                4,
                1,
                0,
                0,
                1
                ) },
            { 13, new SocketData(
                3,
                2,
                0,
                0,
                0
                ) },
            { 14, new SocketData(
                3,
                2,
                0,
                0,
                0
                ) },
            { 15, new SocketData(
                2,
                2,
                0,
                0,
                1
                ) },
            { 16, new SocketData(
                2,
                2,
                0,
                0,
                0
                ) },
            { 17, new SocketData(
                1,
                3,
                0,
                0,
                0
                ) },
            { 18, new SocketData(
                1,
                3,
                0,
                0,
                1
                ) },
            { 19, new SocketData(
                1,
                4,
                1,
                0,
                0
                ) },
            { 20, new SocketData(
                1,
                4,
                1,
                0,
                0
                ) },
            { 21, new SocketData(
                1,
                3,
                2,
                0,
                2
                ) },
            { 22, new SocketData(
                1,
                3,
                2,
                0,
                0
                ) },
            { 23, new SocketData(
                1,
                2,
                3,
                0,
                0
                ) },
            { 24, new SocketData(
                1,
                2,
                3,
                0,
                2
                ) },
            { 25, new SocketData(
                1,
                2,
                4,
                0,
                0
                ) },
            { 26, new SocketData(
                1,
                2,
                4,
                0,
                0
                ) },
            { 27, new SocketData(
                1,
                1,
                4,
                1,
                2
                ) },
            { 28, new SocketData(
                1,
                1,
                4,
                1,
                0
                ) },
            { 29, new SocketData(
                1,
                2,
                3,
                1,
                0
                ) },
            { 30, new SocketData(
                1,
                2,
                3,
                1,
                2
                ) },
            { 31, new SocketData(
                1,
                2,
                2,
                2,
                0
                ) },
            { 32, new SocketData(
                1,
                2,
                2,
                2,
                0
                ) },
            { 33, new SocketData(
                1,
                2,
                2,
                2,
                2
                ) },
            { 34, new SocketData(
                1,
                2,
                2,
                2,
                0
                ) },
            { 35, new SocketData(
                1,
                1,
                3,
                2,
                0
                ) },
            { 36, new SocketData(
                1,
                1,
                3,
                2,
                2
                ) },
            { 37, new SocketData(
                1,
                1,
                3,
                2,
                0
                ) },
            { 38, new SocketData(
                1,
                1,
                3,
                2,
                0
                ) },
            { 39, new SocketData(
                1,
                1,
                3,
                3,
                2
                ) },
            { 40, new SocketData(
                1,
                1,
                3,
                3,
                0
                ) },
            { 41, new SocketData(
                1,
                1,
                2,
                4,
                0
                ) },
            { 42, new SocketData(
                1,
                1,
                2,
                4,
                3
                ) },
            { 43, new SocketData(
                1,
                1,
                2,
                4,
                0
                ) },
            { 44, new SocketData(
                1,
                1,
                2,
                4,
                0
                ) },
            { 45, new SocketData(
                1,
                1,
                2,
                4,
                3
                ) },
            { 46, new SocketData(
                1,
                1,
                2,
                4,
                0
                ) },
            { 47, new SocketData(
                1,
                1,
                1,
                5,
                0
                ) },
            { 48, new SocketData(
                1,
                1,
                1,
                5,
                3
                ) },
            { 49, new SocketData(
                1,
                1,
                1,
                5,
                0
                ) },
            { 50, new SocketData(
                1,
                1,
                1,
                5,
                0
                ) },
            { 51, new SocketData(
                0,
                2,
                2,
                4,
                3
                ) },
            { 52, new SocketData(
                0,
                2,
                2,
                4,
                0
                ) },
            { 53, new SocketData(
                0,
                2,
                2,
                4,
                0
                ) },
            { 54, new SocketData(
                0,
                2,
                2,
                4,
                3
                ) },
            { 55, new SocketData(
                0,
                3,
                3,
                4,
                0
                ) },
            { 56, new SocketData(
                0,
                3,
                3,
                4,
                0
                ) },
            { 57, new SocketData(
                0,
                3,
                3,
                4,
                3
                ) },
            { 58, new SocketData(
                0,
                3,
                3,
                4,
                0
                ) },
            { 59, new SocketData(
                0,
                3,
                3,
                4,
                0
                ) },
            { 60, new SocketData(
                0,
                3,
                3,
                4,
                4
                ) },
            { 61, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 62, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 63, new SocketData(
                0,
                2,
                4,
                6,
                4
                ) },
            { 64, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 65, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 66, new SocketData(
                0,
                2,
                4,
                6,
                4
                ) },
            { 67, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 68, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 69, new SocketData(
                0,
                2,
                4,
                6,
                4
                ) },
            { 70, new SocketData(
                0,
                2,
                4,
                6,
                0
                ) },
            { 71, new SocketData(
                0,
                0,
                5,
                5,
                0
                ) },
            { 72, new SocketData(
                0,
                0,
                5,
                5,
                4
                ) },
            { 73, new SocketData(
                0,
                0,
                5,
                5,
                0
                ) },
            { 74, new SocketData(
                0,
                0,
                5,
                5,
                0
                ) },
            { 75, new SocketData(
                0,
                0,
                5,
                5,
                4
                ) },
            { 76, new SocketData(
                0,
                0,
                5,
                5,
                0
                ) },
            { 77, new SocketData(
                0,
                0,
                5,
                5,
                0
                ) },
            { 78, new SocketData(
                0,
                0,
                5,
                5,
                4
                ) },
            { 79, new SocketData(
                0,
                0,
                5,
                5,
                0
                ) },
            { 80, new SocketData(
                0,
                0,
                5,
                5,
                2
                ) },
            { 81, new SocketData(
                0,
                5,
                2,
                6,
                0
                ) },
            { 82, new SocketData(
                0,
                5,
                2,
                6,
                4
                ) },
            { 83, new SocketData(
                0,
                5,
                2,
                6,
                0
                ) },
            { 84, new SocketData(
                0,
                5,
                2,
                6,
                2
                ) },
            { 85, new SocketData(
                0,
                5,
                2,
                6,
                0
                ) },
            { 86, new SocketData(
                0,
                5,
                2,
                6,
                3
                ) },
            { 87, new SocketData(
                0,
                5,
                2,
                6,
                0
                ) },
            { 88, new SocketData(
                0,
                5,
                2,
                6,
                4
                ) },
            { 89, new SocketData(
                0,
                5,
                2,
                6,
                0
                ) },
            { 90, new SocketData(
                0,
                5,
                2,
                6,
                2
                ) },
            { 91, new SocketData(
                2,
                2,
                2,
                8,
                0
                ) },
            { 92, new SocketData(
                2,
                2,
                2,
                8,
                4
                ) },
            { 93, new SocketData(
                2,
                2,
                2,
                8,
                0
                ) },
            { 94, new SocketData(
                2,
                2,
                2,
                8,
                4
                ) },
            { 95, new SocketData(
                2,
                2,
                2,
                8,
                0
                ) },
            { 96, new SocketData(
                2,
                2,
                2,
                8,
                4
                ) },
            { 97, new SocketData(
                2,
                2,
                2,
                9,
                0
                ) },
            { 98, new SocketData(
                2,
                2,
                2,
                9,
                4
                ) },
            { 99, new SocketData(
                3,
                3,
                3,
                10,
                0
                ) },
            { 100, new SocketData(
                3,
                3,
                3,
                10,
                4
                ) }
        };
    }
	#endregion
	
	#region Public classes
    /// <summary>
    /// Plain mutable holder for one table row, and each key in the dictionary gets its own
    /// instance, so changing a field affects only that key. Guard classes follow a schedule: 1 on
    /// every third key from 3 to 18, 2 on every third key from 21 to 39, and 3 on every third key
    /// from 42 to 57. After that it is mostly 4 (key 60, keys 63 to 78 in threes, and every even
    /// key from 92 to 100), with 2 and 3 mixed in from 80 to 90. The highest value used is 4.
    /// </summary>
    public class SocketData
	{
		// How many sockets of each class that must be destroyed before advancing to the next socket
		public int countA;
		public int countB;
		public int countC;
		public int countD;
		
		// A socket can spawn special enemies that guards it. guard == 0 means that no guards will spawn 
		public int guardClass;

        /// <summary>
        /// Parameters map in order, A to countA through D to countD, then guard to guardClass;
        /// leaving guard out gives 0, meaning no guards. Values are stored as given with no range
        /// check, so a zero count asks for none of that class, as in key 1 with SocketData(1, 0, 0,
        /// 0, 0).
        /// </summary>
        public SocketData (int A, int B, int C, int D, int guard = 0)
		{
			countA = A;
			countB = B;
			countC = C;
			countD = D;
			// Every row in the table passes guard explicitly, so the table itself does not depend
			// on the default of 0.
			guardClass = guard;
		}
	}
	#endregion
}
