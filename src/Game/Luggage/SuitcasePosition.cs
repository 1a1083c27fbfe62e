/*
 * Represents a cell in a 4-column, 2-row suitcase grid. Newtonsoft's opt-in mode serializes only
 * the two private coordinate fields. Implicit conversions to and from Unity's Vector2 round
 * fractional values, and positions order by row-major slot index.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Game.Luggage
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct SuitcasePosition
    {
        public const int kNumColumns = 4;
        public const int kNumRows = 2;

        [JsonProperty]
        private int _x;
        [JsonProperty]
        private int _y;

        /// <summary>
        /// (-1,-1) fails IsValid, whereas default(SuitcasePosition) is (0,0), which is a valid
        /// cell.
        /// </summary>
        public static SuitcasePosition invalid { get { return new SuitcasePosition() { _x = -1, _y = -1 }; } }

        public SuitcasePosition(int x, int y)
        {
            _x = x;
            _y = y;
        }

        public int x { get { return _x; } }
        public int y { get { return _y; } }

        /// <summary>
        /// Row-major numbering, so valid cells map to 0 through 7; for example, (3,1) gives 4*1+3 =
        /// 7.
        /// </summary>
        public int slotIndex { get { return kNumColumns * y + x; } }

        public bool IsValid()
        {
            return 0 <= x && x < kNumColumns && 0 <= y && y < kNumRows;
        }

        public static bool operator==(SuitcasePosition lhs, SuitcasePosition rhs)
        {
            return lhs.x == rhs.x && lhs.y == rhs.y;
        }

        public static bool operator!=(SuitcasePosition lhs, SuitcasePosition rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is SuitcasePosition && this == (SuitcasePosition)other;
        }

        public override int GetHashCode()
        {
            return Utils.Hash.Combine(x, y);
        }

        public int CompareTo(SuitcasePosition other)
        {
            // A negative result means this position's slot comes before the other's.
            return this.slotIndex - other.slotIndex;
        }

        public static SuitcasePosition FromVector2(Vector2 vector)
        {
            // RoundToInt rounds halves to even, so (2.6, 0.5) becomes (3,0). Results are not
            // range-checked.
            return new SuitcasePosition(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
        }

        public static Vector2 ToVector2(SuitcasePosition suitcasePosition)
        {
            return new Vector2(suitcasePosition.x, suitcasePosition.y);
        }

        /// <summary>
        /// Any Vector2 passed where a position is expected is rounded without notice.
        /// </summary>
        public static implicit operator SuitcasePosition(Vector2 src)
        {
            return FromVector2(src);
        }

        public static implicit operator Vector2(SuitcasePosition src)
        {
            return ToVector2(src);
        }

        public override string ToString()
        {
            return "(" + x + "," + y + ")";
        }
    }
}
