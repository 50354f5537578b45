namespace LorneRel.Editor
{
    public class Snapshot
    {
    }
}
