/*
 * Nests rating figures in three levels: a summary holds a main and a current branch, and each
 * branch holds totals, sales and service ratings, and a locator link.
 */
namespace Zalrador.Core.Services.Ratings
{
    public class RatingSummaryDTO
    {
        public RatingBranchDTO MainBranch { get; set; }
        public RatingBranchDTO CurrentBranch { get; set; }
    }

    public class RatingBranchDTO
    {
        /// <summary>
        /// Nullable, so a missing figure stays null instead of reading as zero.
        /// </summary>
        public double? totalCount { get; set; }
        public double? totalRating { get; set; }
        public RatingDTO sales { get; set; }
        public RatingDTO service { get; set; }
        public string FordDealerLocatorURL { get; set; }
    }

    public class RatingDTO
    {
        public double? count { get; set; }
        public double? rating { get; set; }
    }
}
