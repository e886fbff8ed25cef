/*
 * Pins the patient-matching rules: the weighted string and date scores, the two string
 * comparisons, and the total MatchScore that combines them. The expected values read as weight
 * multiples: with weight 3 an exact string match gives 15 (5 × 3) and a case-insensitive match
 * gives 6 (2 × 3). With weight 2 equal dates give 10 (5 × 2) and two missing dates give 4 (2 × 2).
 * The patient tests compare differences between scores rather than absolute totals.
 */
using System;
using NoahSystemCS_SharedLib;
using PatientManagerControlsLibrary.ViewModel;
using Xunit;

namespace PatientManagerControlsLibrary.Tests
{
    public class MatchRulesTests
    {
        /// <summary>
        /// Two missing values score 1, and a blank " " against "" is expected to score the same.
        /// One missing value or a different spelling scores 0.
        /// </summary>
        [Theory]
        [InlineData(null, null, 1)]
        [InlineData("Smith", null, 0)]
        [InlineData(null, "Smith", 0)]
        [InlineData(" ", "", 1)]
        [InlineData("Smith", "Smith", 15)]
        [InlineData("Smith", "SMITH", 6)]
        [InlineData("Smith", "Smyth", 0)]
        public void StringScoreWeighsExactAboveCaseInsensitive(string a, string b, int expected)
        {
            Assert.Equal(expected, a.GetNoahMatchScore(b, 3));
        }

        [Fact]
        public void DateScoreRewardsEqualDatesAndTwoMissingDates()
        {
            var birth = new DateTime(1950, 3, 4);
            Assert.Equal(10, birth.GetNoahMatchScore(birth, 2));
            Assert.Equal(4, DateTime.MinValue.GetNoahMatchScore(DateTime.MinValue, 2));
            Assert.Equal(0, birth.GetNoahMatchScore(DateTime.MinValue, 2));
            // No weight is passed here, and dates one day apart score 0 whatever the weight.
            Assert.Equal(0, birth.GetNoahMatchScore(birth.AddDays(1)));
        }

        [Fact]
        public void CaseSensitiveCompareTakesEmptyAsMissing()
        {
            // The case-sensitive compare treats "" and null as equal, while null against a real
            // name is not equal.
            Assert.True("".MyCompareCase(null));
            Assert.True("Ann".MyCompareCase("Ann"));
            Assert.False("Ann".MyCompareCase("ANN"));
            Assert.False("Ann".MyCompareCase(null));
            Assert.False(((string)null).MyCompareCase("Ann"));
        }

        [Fact]
        public void CaseInsensitiveCompareTellsEmptyFromMissing()
        {
            Assert.True(((string)null).MyCompareNoCase(null));
            Assert.True("Ann".MyCompareNoCase("ANN"));
            // The case-insensitive compare is the opposite for "" against null: only two nulls are
            // equal.
            Assert.False("".MyCompareNoCase(null));
            Assert.False(((string)null).MyCompareNoCase("Ann"));
            Assert.False("Ann".MyCompareNoCase("Anne"));
        }

        [Fact]
        public void PatientScoreCountsPatientNoOnlyWithoutAutomaticNumbering()
        {
            var imported = NewPatient("1001", "Ann", "Lee");
            var existing = NewPatient("1001", "Ann", "Lee");

            int automatic = imported.MatchScore(existing, true);
            int manual = imported.MatchScore(existing, false);

            // The same patient number "1001" adds 25 points when automatic numbering is off.
            Assert.Equal(25, manual - automatic);
        }

        [Fact]
        public void PatientScoreRanksTheCloserCandidateHigher()
        {
            var imported = NewPatient("1001", "Ann", "Lee");
            var sameName = NewPatient("2002", "Ann", "Lee");
            var otherCase = NewPatient("2003", "ANN", "LEE");
            var otherPerson = NewPatient("2004", "Bob", "Ray");
            // Changing the gender makes this candidate differ in more than the names and the
            // number.
            otherPerson.Gender = 1;

            int best = imported.MatchScore(sameName, true);
            int middle = imported.MatchScore(otherCase, true);
            int worst = imported.MatchScore(otherPerson, true);

            // The candidates share gender, birth date and city and differ from the import in
            // patient number alike, so the 12-point gap comes from the case-insensitive name
            // matches.
            Assert.Equal(12, best - middle);
            Assert.True(middle > worst);
        }

        /// <summary>
        /// Fixes gender, birth date and city so that only the passed fields differ between
        /// candidates.
        /// </summary>
        private static Noah4Patient NewPatient(string patientNo, string firstName, string lastName)
        {
            return new Noah4Patient()
            {
                PatientNo = patientNo,
                FirstName = firstName,
                LastName = lastName,
                Gender = 2,
                BirthDate = new DateTime(1950, 3, 4),
                City = "Aarhus"
            };
        }
    }
}
