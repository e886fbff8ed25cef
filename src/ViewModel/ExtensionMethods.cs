/*
 * Null-aware string comparisons and a weighted scheme that scores how closely two Noah4Patient
 * records agree. MatchScore adds up per-field results from the string and DateTime
 * GetNoahMatchScore overloads, each scaled by its own weight, so a higher total means more fields
 * agree, with exact matches worth more.
 */
using System;
using System.Linq;

namespace PatientManagerControlsLibrary.ViewModel
{
    static class MyExtensionMethods
    {
        internal static bool MyCompareNoCase(this string a, string b)
        {
            // Here two nulls are equal, but null and an empty string are not.
            if (a == null && b == null) return true;
            if (a != null && b == null) return false;
            if (a == null && b != null) return false;
            return a.Equals(b, StringComparison.CurrentCultureIgnoreCase);
        }

        internal static bool MyCompareCase(this string a, string b)
        {
            // Unlike MyCompareNoCase, this treats null and empty as equal, so null against ""
            // returns true; the comparison itself is case-sensitive.
            if (String.IsNullOrEmpty(a) && String.IsNullOrEmpty(b)) return true;
            if (a != null && b == null) return false;
            if (a == null && b != null) return false;
            return a.Equals(b);
        }

        internal static int GetNoahMatchScore(this string a, string b, int ScoreWeight = 1)
        {
            // Null checks come before the whitespace check, so null against "" scores 0, while two
            // nulls or two blank strings score a flat 1 that ignores the weight.
            if (a == null && b == null) return 1;
            if (a != null && b == null) return 0;
            if (a == null && b != null) return 0;
            if (String.IsNullOrWhiteSpace(a) && String.IsNullOrWhiteSpace(b)) return 1;
            // An exact match scores 5×weight and a case-only difference 2×weight, so with weight
            // 2, "Smith"/"Smith" gives 10 and "Smith"/"SMITH" gives 4.
            if (a.Equals(b)) return 5 * ScoreWeight;
            if (a.Equals(b, StringComparison.CurrentCultureIgnoreCase)) return 2 * ScoreWeight;
            return 0;
        }

        internal static int GetNoahMatchScore(this DateTime a, DateTime b, int ScoreWeight = 1)
        {
            // Two MinValue dates score only 2×weight, not the 5×weight an equal pair would get,
            // because this check runs first.
            if (a.Equals(DateTime.MinValue) && b.Equals(DateTime.MinValue)) return 2 * ScoreWeight;
            if (a.Equals(b)) return 5 * ScoreWeight;
            return 0;
        }


        internal static int MatchScore(this NoahSystemCS_SharedLib.Noah4Patient a, NoahSystemCS_SharedLib.Noah4Patient b, bool _isAutomaticNumbering)
        {
            int score = 0;

            // The patient number counts only when numbering is not automatic, and its weight of 5
            // makes an exact match worth 25.
            if (!_isAutomaticNumbering) score += a.PatientNo.GetNoahMatchScore(b.PatientNo,5);

            // Gender adds a flat 2 with no weighting.
            if (a.Gender == b.Gender) score += 2;

            score += a.FirstName.GetNoahMatchScore(b.FirstName,2);
            score += a.LastName.GetNoahMatchScore(b.LastName,2);
            score += a.MiddleName.GetNoahMatchScore(b.MiddleName,1);
            score += a.BirthDate.GetNoahMatchScore(b.BirthDate,2);
            score += a.Address1.GetNoahMatchScore(b.Address1,1);
            score += a.Address2.GetNoahMatchScore(b.Address2,1);
            score += a.Address3.GetNoahMatchScore(b.Address3,1);
            score += a.City.GetNoahMatchScore(b.City,1);
            score += a.SSNumber.GetNoahMatchScore(b.SSNumber,1);
            score += a.Zip.GetNoahMatchScore(b.Zip,1);
            score += a.EMail.GetNoahMatchScore(b.EMail,1);
            score += a.SSNumber.GetNoahMatchScore(b.SSNumber,1);
            return score;
        }

    }
}
