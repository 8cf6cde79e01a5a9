/*
 * Models a page of reviews: a summary pairs metadata with a list of reviews. The metadata gives a
 * total item count and a page number, size and total. Each review carries author, vehicle and
 * response text and a float rating.
 */
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Ratings
{
    public class ReviewSummaryDTO
    {
        public ReviewMetaDTO meta { get; set; }

        public IList<ReviewInfoDTO> Reviews { get; set; }
    }

    public class ReviewInfoDTO
    {
        public int id { get; set; }
        public string author { get; set; }
        public string body { get; set; }
        public string transactionCode { get; set; }
        public string vehicleMake { get; set; }
        public string vehicleModel { get; set; }
        public string vehicleYear { get; set; }
        public string authorEmail { get; set; }
        public string surveyId { get; set; }
        public string authorNickname { get; set; }
        /// <summary>
        /// A non-nullable float, unlike the double? values in RatingDTO, so it reads as 0 when
        /// never set.
        /// </summary>
        public float rating { get; set; }
        public string type { get; set; }
        public string response { get; set; }
        public string dealership { get; set; }
        /// <summary>
        /// The timestamps are nullable, so a review lacking one holds null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? submittedAt { get; set; }

        public DateTime? createdAt { get; set; }
        public DateTime? updatedAt { get; set; }
    }

    public class ReviewMetaDTO
    {
        public int totalItems { get; set; }
        public ReviewsPaginationDTO page { get; set; }
    }
    public class ReviewsPaginationDTO
    {
        public int number { get; set; }
        public int size { get; set; }
        public int total { get; set; }
    }
}
