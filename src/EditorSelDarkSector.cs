/*
 * Editor tool that places a dark sector ball, overriding GetBoardType with the board type that
 * DarkSectorBall declares.
 */
using UnityEngine;

public class EditorSelDarkSector : EditorSelector
{
    public override Ball CreateImpl(EditorCell cell, bool symmerty = false)
    {
        base.CreateImpl(cell);
        return BallsFactory.Instance.InstantiateDarkSector();
    }

    public override Board.BoardType GetBoardType()
    {
        return DarkSectorBall.darkSectorBallBoardType;
    }
}
