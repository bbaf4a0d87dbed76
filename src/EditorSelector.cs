using UnityEngine;

/// <summary>
/// An item of the level editor's palette. A click selects it; a cell pressed afterwards gets the
/// item's piece (Create), a right press removes the piece of the item's board from the cell. A
/// plain item makes a flower of flowerId; subclasses make other pieces or change the cell's ball.
/// With symmetry on, the mirrored cell gets the same piece.
/// </summary>
public class EditorSelector : MonoBehaviourEx
{
    protected static EditorSelector selected;

    /// <summary>
    /// Flower made by a plain palette item (1 to 5); 0 makes none.
    /// </summary>
    public int flowerId;

    /// <summary>
    /// The palette button's click (NGUI OnClick message).
    /// </summary>
    public void OnClick()
    {
        selected = this;
    }

    public static void CreateSelectedElem(EditorCell cell)
    {
        if (selected != null)
        {
            selected.Create(cell, LevelEditor.inst.symmetryMode);
        }
    }

    public static void DeleteSelectedElem(EditorCell cell)
    {
        Board.BoardType boardType = selected != null ? selected.GetBoardType() : Board.BoardType.Main;
        DeleteBall(cell, boardType);
        EditorCell mirror = LevelEditor.inst.symmetryMode ? LevelEditor.inst.GetMirrorCell(cell) : null;
        if (mirror != null)
        {
            DeleteBall(mirror, boardType);
        }
    }

    public static void HighlightItem(EditorCell cell, bool active)
    {
        cell.Highlight(active);
        EditorCell mirror = LevelEditor.inst.symmetryMode ? LevelEditor.inst.GetMirrorCell(cell) : null;
        if (mirror != null && mirror != cell)
        {
            mirror.Highlight(active);
        }
    }

    public virtual Board.BoardType GetBoardType()
    {
        return Board.BoardType.Main;
    }

    public virtual void Create(EditorCell cell, bool symmerty = false)
    {
        Ball ball = CreateImpl(cell, symmerty);
        if (ball != null)
        {
            Board board = BoardsController.GetBoard(GetBoardType());
            InitBall(ball, cell);
            ball.Init();
            ball.MountToBoard(cell.transform.position - board.transform.position);
            cell.SetBall(ball, GetBoardType());
        }
        EditorCell mirror = symmerty ? LevelEditor.inst.GetMirrorCell(cell) : null;
        if (mirror != null && mirror != cell)
        {
            Create(mirror, false);
        }
    }

    /// <summary>
    /// Clears the cell on the item's board and makes the new piece: the flower of a plain item,
    /// none otherwise.
    /// </summary>
    public virtual Ball CreateImpl(EditorCell cell, bool symmerty = false)
    {
        DeleteBall(cell, GetBoardType());
        return flowerId > 0 ? BallsFactory.Instance.InstantiateFlowerBall(flowerId, true) : null;
    }

    protected virtual void InitBall(Ball ball, EditorCell cell)
    {
        ball.gameObject.SetSceneLayerRecursively();
    }

    /// <summary>
    /// Removes the cell's ball on that board; the fixed ball stays.
    /// </summary>
    protected static void DeleteBall(EditorCell cell, Board.BoardType boardType)
    {
        Ball ball = cell.GetBall(boardType);
        if (ball != null && !ball.isFixed)
        {
            ball.Destroy();
            cell.SetBall(null, boardType);
        }
    }
}
