/// <summary>
/// Lists the corners LB, RB, RT and LT, then their In variants in the same order, then None last.
/// </summary>
public enum CornerId
{
    LB, RB, RT, LT, InLB, InRB, InRT, InLT, None
}
