namespace Common.Core
{
    /// <summary>
    /// A method that takes nothing and returns nothing (the programs' name for it).
    /// </summary>
    public delegate void Action();
}
