/*
 * Carries the amounts that a gift card or loyalty transaction hands back: the processed amount,
 * the gift balance and the loyalty balance, along with the host's transaction id. BrabezoService
 * builds one from the strings the transaction interface returns, and gives callers a zeroed one
 * whenever a request fails.
 */
using System;
using System.Globalization;

namespace AlteNor
{
    public class AccountBalances
    {
        private decimal _processed;
        private decimal _giftCard;
        private decimal _loyaltyPoints;
        private string _transactionId;

        public AccountBalances()
        {
            // These assignments equal the decimal default, so an instance built this way reads as
            // all zero with a null TransactionId.
            Processed = 0.0M;
            GiftCard = 0.0M;
            LoyaltyPoints = 0.0M;
        }

        /// <summary>
        /// Blank or whitespace strings leave that field at zero. Non-blank text goes through
        /// Convert.ToDecimal under the invariant culture and throws FormatException if it does not
        /// parse, e.g. "12.50" gives 12.50M.
        /// </summary>
        public AccountBalances(string processed, string gift, string loyalty, string transactionId)
        {
            if (!String.IsNullOrWhiteSpace(processed)) Processed = Convert.ToDecimal(processed, CultureInfo.InvariantCulture);
            if (!String.IsNullOrWhiteSpace(gift)) GiftCard = Convert.ToDecimal(gift, CultureInfo.InvariantCulture);
            if (!String.IsNullOrWhiteSpace(loyalty)) LoyaltyPoints = Convert.ToDecimal(loyalty, CultureInfo.InvariantCulture);
            // The id is stored as given, with no blank check, so null or whitespace passes through
            // unchanged, unlike the three amounts.
            TransactionId = transactionId;
        }

        /// <summary>
        /// These are plain field-backed properties with no validation, so negative or any other
        /// decimal value is accepted as set.
        /// </summary>
        public decimal Processed
        {
            get
            {
                return _processed;
            }
            set
            {
                _processed = value;
            }
        }

        public decimal GiftCard
        {
            get
            {
                return _giftCard;
            }
            set
            {
                _giftCard = value;
            }
        }

        public decimal LoyaltyPoints
        {
            get
            {
                return _loyaltyPoints;
            }
            set
            {
                _loyaltyPoints = value;
            }
        }

        public string TransactionId
        {
            get
            {
                return _transactionId;
            }
            set
            {
                _transactionId = value;
            }
        }
    }
}
