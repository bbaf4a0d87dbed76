/*
 * Manages the rows of the level editor's predefined flower order. It rebuilds them from a level,
 * writes them back in grid order, and finds or shrinks the row that holds a given ball's board
 * coordinate. Each change to the list ends with UpdateList, which repositions the grid, renumbers
 * every row and refreshes the editor's order view.
 */
using UnityEngine;

public class PrefindedOrderContainer : MonoBehaviourEx {
    public GameObject predefinedOrderInputPrefab;
    public UIScrollView orderList;
    public UIGrid grid;

    /// <summary>
    /// Existing rows are hidden and queued for destruction, then one new row is created for each
    /// saved item, in the saved order.
    /// </summary>
    public void InitPredefinedOrder(System.Collections.Generic.List<LevelModel.PredefinedFlowerItem> predefinedFlowersOrder) {
        var childs = grid.GetChildList();
        for (int i = 0; i < childs.Count; i++) {
            childs[i].gameObject.SetActive(false);
            Destroy(childs[i].gameObject);
        }

        for (int i = 0; i < predefinedFlowersOrder.Count; i++) {
            var item = AddItem();
            item.Init(predefinedFlowersOrder[i]);
        }

        UpdateList();
    }

    /// <summary>
    /// Returns null when the list is empty.
    /// </summary>
    public PredefinedOrderInput GetLastItem() {
        var childs = grid.GetChildList();
        return childs.Count > 0 ? childs[childs.Count - 1].GetComponent<PredefinedOrderInput>() : null;
    }

    /// <summary>
    /// Does not call UpdateList, so callers must renumber afterwards.
    /// </summary>
    public PredefinedOrderInput AddItem() {
        var item = GameObject.Instantiate(predefinedOrderInputPrefab) as GameObject;
        item.transform.Reset(grid.transform);
        item.SetActive(true);
        return item.GetComponent<PredefinedOrderInput>();
    }

    public void RemoveItem(Ball ball) {
        var modelPoint = LevelModel.BallModel.BoardToModelPosition(ball.transform.localPosition);
        var coord = new LevelModel.PredefinedFlowerItem.Coord(Mathf.RoundToInt(modelPoint.x), Mathf.RoundToInt(modelPoint.y));
        // Expects the ball to belong to some row; GetItem returns null otherwise, and the next
        // line would then throw.
        var input = GetItem(ball);
        input.positions.Remove(coord);
        // A row left with no coordinates is removed, since UpdateView needs at least one.
        if (input.positions.Count == 0) {
            input.gameObject.SetActive(false);
            Destroy(input.gameObject);
        }
        UpdateList();
    }

    public void SavePredefinedOrder(LevelModel level) {
        // Replaces the level's order with one item per row, in the grid's order.
        level.predefinedFlowersOrder.Clear();
        var childs = grid.GetChildList();
        for (int i = 0; i < childs.Count; i++) {
            level.predefinedFlowersOrder.Add(childs[i].GetComponent<PredefinedOrderInput>().GetItem());
        }
    }

    public void UpdateList() {
        grid.Reposition();
        var childs = grid.GetChildList();
        for (int i = 0; i < childs.Count; i++) {
            var input = childs[i].GetComponent<PredefinedOrderInput>();
            input.UpdateView();
        }

        LevelEditor.inst.UpdatePredefinedOrderView();
    }

    public void ClearList() {
        var childs = grid.GetChildList();
        for (int i = 0; i < childs.Count; i++) {
            childs[i].gameObject.SetActive(false);
            Destroy(childs[i].gameObject);
        }

        UpdateList();
    }

    /// <summary>
    /// Returns the first row whose coordinates contain the ball's rounded model position, or null
    /// for a null ball or when no row matches.
    /// </summary>
    public PredefinedOrderInput GetItem(Ball ball) {
        if (ball != null) {
            var modelPoint = LevelModel.BallModel.BoardToModelPosition(ball.transform.localPosition);
            var coord = new LevelModel.PredefinedFlowerItem.Coord(Mathf.RoundToInt(modelPoint.x), Mathf.RoundToInt(modelPoint.y));
            var childs = grid.GetChildList();
            for (int i = 0; i < childs.Count; i++) {
                var input = childs[i].GetComponent<PredefinedOrderInput>();
                if (input.positions.Contains(coord)) {
                    return input;
                }
            }
        }
        return null;
    }
}
