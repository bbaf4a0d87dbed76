/*
 * One row of the level editor's predefined flower order list. It holds the board coordinates of
 * the balls in this step, and its number comes from its position among the grid's children, so the
 * container's UpdateList renumbers it.
 */
using UnityEngine;

public class PredefinedOrderInput : MonoBehaviourEx {
    public UILabel ValueLabel;

    [System.NonSerialized]
    public System.Collections.Generic.List<LevelModel.PredefinedFlowerItem.Coord> positions = new System.Collections.Generic.List<LevelModel.PredefinedFlowerItem.Coord>();

    /// <summary>
    /// Zero-based position of this row in the container's grid, or -1 when it is not among the
    /// grid's children.
    /// </summary>
    public int Index {
        get {
            return LevelEditor.inst.EditorView.prefindedOrderContainer.grid.GetChildList().IndexOf(transform);
        }
    }

    public LevelModel.PredefinedFlowerItem GetItem() {
        return new LevelModel.PredefinedFlowerItem(positions);
    }

    public void UpdateView() {
        // Needs at least one position. Example: the first row with the single coordinate (3, 4)
        // reads "#1: <3:4>", and with two or more coordinates it reads "#1: ...".
        ValueLabel.text = string.Format("#{0}: ", Index + 1) + (positions.Count > 1 ? "..." : string.Format("<{0}:{1}>", positions[0].x, positions[0].y));
    }

    public void Init(LevelModel.PredefinedFlowerItem predefinedFlowerItem) {
        positions = predefinedFlowerItem.positions;
    }

    public void AddPosition(Ball ball) {
        // Takes the ball's world position minus the board's local position, converts it to model
        // coordinates, and rounds each axis to the nearest integer.
        var modelPoint = LevelModel.BallModel.BoardToModelPosition(ball.transform.position - Board.Main.transform.localPosition);
        positions.Add(new LevelModel.PredefinedFlowerItem.Coord(Mathf.RoundToInt(modelPoint.x), Mathf.RoundToInt(modelPoint.y)));
    }

    public void OnDeleteClick() {
        // Destroy takes effect only at the end of the frame, so the row is deactivated first and
        // is already hidden when UpdateList repositions the grid.
        gameObject.SetActive(false);
        Destroy(gameObject);
        LevelEditor.inst.EditorView.prefindedOrderContainer.UpdateList();
    }
}
