// Stand-in for the game's PieceTable: only the method that the hooks are put on.
public class PieceTable
{
    public void UpdateAvailable() { }
}
