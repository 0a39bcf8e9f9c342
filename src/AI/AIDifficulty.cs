/*
 * Declares four byte-backed AI difficulty levels, Easy as zero through Insane.
 */
namespace InsaneGame4.AI
{
    public enum AIDifficulty : byte { Easy, Normal, Hard, Insane }
}
