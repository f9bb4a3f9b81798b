namespace AlteNor
{
    /// <summary>
    /// Kinds of gift card and loyalty transactions; FundGiftCard is explicitly 0 and the rest count up
    /// from it, so reordering changes their numeric values.
    /// </summary>
    public enum BrabezoTransactionItemEnum
    {
        FundGiftCard = 0,
        RedeemGiftCard,
        IssuePoints,
        RedeemPoints
    }
}
