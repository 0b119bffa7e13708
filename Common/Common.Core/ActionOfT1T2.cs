namespace Common.Core
{
    /// <summary>
    /// A method that takes two arguments and returns nothing (the programs' name for it).
    /// </summary>
    public delegate void Action<in T1, in T2>(T1 arg1, T2 arg2);
}
