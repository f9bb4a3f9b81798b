namespace AlteNor
{
    /// <summary>
    /// Kinds of gift card and loyalty transactions; FundGC is explicitly 0 and the rest count up
    /// from it, so reordering changes their numeric values.
    /// </summary>
    public enum BrabezoTransactionItemEnum
    {
        FundGC = 0,
        FundGiftCard = FundGC,
        RedeemGC,
        RedeemGiftCard = RedeemGC,
        IssueLylty,
        IssuePoints = IssueLylty,
        RedeemLylty,
        RedeemPoints = RedeemLylty
    }
}
