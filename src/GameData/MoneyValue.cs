/*
 * Holds an amount of money as a single signed count of pence, at 240 pence to the pound. Every
 * factory, comparison and arithmetic operator works on that one long, and pounds and the leftover
 * pence are derived from it only when read or formatted. Only the pence field is written to JSON.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace GameData {
    /// <summary>
    /// With opt-in serialization only the member marked JsonProperty is written, so the derived
    /// pounds and pence properties never appear in JSON.
    /// </summary>
    [System.Serializable, JsonObject(MemberSerialization.OptIn)]
    public struct MoneyValue {
        [JsonProperty]private long m_valueInPence;


        public static byte pencePerPound { get { return 240; } }
        public static MoneyValue zero { get { return MoneyValue.ForPence(0); } }

        public static MoneyValue ForPounds(long pounds) {
            // The byte is widened to long before multiplying, so ForPounds(3) gives 720 pence.
            return ForPence(pounds * pencePerPound);
        }
        public static MoneyValue ForPounds(float pounds) {
            return ForPence(pounds * (float)pencePerPound);
        }
        public static MoneyValue ForPence(long pence) {
            return new MoneyValue(pence);
        }
        public static MoneyValue ForPence(float pence) {
            // The int cast truncates toward zero and drops fractional pence, so 2.9f becomes 2 and
            // -2.9f becomes -2.
            return ForPence((int)pence);
        }
        public static MoneyValue ForPoundsAndPence(long pounds, short pence) {
            // The pence argument is not range-checked, so (2, 10) gives 490 pence and a pence
            // value of 240 or more spills into the pounds.
            return ForPence(pounds * pencePerPound + pence);
        }


        /// <summary>
        /// Integer division truncates toward zero, so for -250 pence pounds is -1 and pencePart is
        /// -10, both carrying the sign.
        /// </summary>
        public long pounds { get { return pence / pencePerPound; } }
        public float poundsFloat { get { return pence / (float)pencePerPound; } }
        public long pence { get { return m_valueInPence; } }
        public short pencePart { get { return (short)(pence % pencePerPound); } }


        public override bool Equals(object obj) {
            return obj is MoneyValue && (MoneyValue)obj == this;
        }
        public override string ToString() {
            // Abs strips the sign from the pence part, so -250 pence prints as "£-1/10d".
            return "£" + pounds + "/" + Mathf.Abs(pencePart) + "d";
        }
        public string ToStringWithCommas() {
            // N0 groups the pounds with the current culture's separators, so 1234567 pounds prints
            // as "£1,234,567/0d" under a comma-grouping culture.
            return "£" + string.Format("{0:N0}", pounds) + "/" + Mathf.Abs(pencePart) + "d";
        }
        /// <summary>
        /// Interpolation runs in float and is then truncated to int, so 0 and 240 pence at alpha
        /// 0.5 give 120.
        /// </summary>
        public static MoneyValue Lerp(MoneyValue lhs, MoneyValue rhs, float alpha) {
            float lhsPence = lhs.pence;
            float rhsPence = rhs.pence;
            float resultPence = Mathf.Lerp(lhsPence, rhsPence, alpha);
            return ForPence((int)resultPence);
        }

        public static MoneyValue Min(MoneyValue lhs, MoneyValue rhs) {
            // When the two values are equal, lhs is returned.
            if (lhs <= rhs) {
                return lhs;
            }
            return rhs;
        }

        public static MoneyValue Max(MoneyValue lhs, MoneyValue rhs) {
            if (lhs >= rhs) {
                return lhs;
            }
            return rhs;
        }

        public MoneyValue RoundToSignificantFigures(int numSignificantFigures) {
            // The pence are cast to int before rounding.
            return ForPence(Utils.Maths.RoundToSignificantFigures((int)pence, numSignificantFigures));
        }


        public override int GetHashCode() {
            // The hash uses the same pence value as ==, so values that compare equal also hash
            // equally.
            return pence.GetHashCode();
        }
        public static bool operator ==(MoneyValue lhs, MoneyValue rhs) {
            return lhs.pence == rhs.pence;
        }
        public static bool operator !=(MoneyValue lhs, MoneyValue rhs) {
            return lhs.pence != rhs.pence;
        }
        public static bool operator <(MoneyValue lhs, MoneyValue rhs) {
            return lhs.pence < rhs.pence;
        }
        public static bool operator <=(MoneyValue lhs, MoneyValue rhs) {
            return lhs.pence <= rhs.pence;
        }
        public static bool operator >=(MoneyValue lhs, MoneyValue rhs) {
            return lhs.pence >= rhs.pence;
        }
        public static bool operator >(MoneyValue lhs, MoneyValue rhs) {
            return lhs.pence > rhs.pence;
        }


        public static MoneyValue operator -(MoneyValue value) {
            return ForPence(-value.pence);
        }
        public static MoneyValue operator +(MoneyValue lhs, MoneyValue rhs) {
            return ForPence(lhs.pence + rhs.pence);
        }
        public static MoneyValue operator -(MoneyValue lhs, MoneyValue rhs) {
            return ForPence(lhs.pence - rhs.pence);
        }

        public static MoneyValue operator *(long lhs, MoneyValue rhs) { return ForPence(lhs * rhs.pence); }
        public static MoneyValue operator *(MoneyValue lhs, long rhs) { return ForPence(lhs.pence * rhs); }

        /// <summary>
        /// Float and double products are truncated toward zero by the long cast, so 240 pence times
        /// 0.3 gives 72.
        /// </summary>
        public static MoneyValue operator *(float lhs, MoneyValue rhs) { return ForPence((long)(lhs * rhs.pence)); }
        public static MoneyValue operator *(MoneyValue lhs, float rhs) { return ForPence((long)(lhs.pence * rhs)); }
        public static MoneyValue operator *(double lhs, MoneyValue rhs) { return ForPence((long)(lhs * rhs.pence)); }
        public static MoneyValue operator *(MoneyValue lhs, double rhs) { return ForPence((long)(lhs.pence * rhs)); }

        /// <summary>
        /// Integer division truncates, so 5 pence divided by 2 gives 2.
        /// </summary>
        public static MoneyValue operator /(MoneyValue lhs, long rhs) { return ForPence(lhs.pence / rhs); }
        public static MoneyValue operator /(MoneyValue lhs, float rhs) { return ForPence((long)(lhs.pence / rhs)); }
        public static MoneyValue operator /(MoneyValue lhs, double rhs) { return ForPence((long)(lhs.pence / rhs)); }


        /// <summary>
        /// The constructor is private, so every instance is created through ForPence.
        /// </summary>
        private MoneyValue(long pence) {
            m_valueInPence = pence;
        }
    }
}
