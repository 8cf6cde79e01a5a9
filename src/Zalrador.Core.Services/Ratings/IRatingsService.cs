/*
 * Declares reads of a branch rating and of paged reviews; by default, reviews start at page 1 with
 * 10 per page.
 */
namespace Zalrador.Core.Services.Ratings
{
    public interface IRatingsService
    {
        RatingBranchDTO GetRating(string idford);
        ReviewSummaryDTO GetReviews(string dealerIdBranch, string type = "", bool fetchAll = false, int pageSize = 10, int pageNumber = 1);
    }
}
