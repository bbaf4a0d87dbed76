// The level editor scene's objects as the scene file would hold them: the play field, the editor with its cell
// template (on the layer "EditorCell") and the palette of pieces.
using UnityEngine;
using static SceneKit;

/// <summary>
/// Builds the scene "LevelEditor".
/// </summary>
public static class EditorScene
{
    public static void Build()
    {
        MPGame game = GameScene.BuildField();
        Transform root = game.transform.parent;
        Vector2 centre = GameScene.BoardCentre;

        var editor = Add<LevelEditor>(Obj("LevelEditor", root));
        GameObject cell = Obj("EditorCell", editor.transform, centre.x, centre.y, EditorCellLayer);
        cell.AddComponent<CircleCollider2D>().radius = 30f;
        Sink(cell, 60f, 60f);
        var editorCell = editor.cellTemplate = Add<EditorCell>(cell);
        editorCell.sprite = Add<tk2dSprite>(Obj("Sprite", cell.transform, 0f, 0f, EditorCellLayer));
        editorCell.sprite.gameObject.AddComponent<CircleCollider2D>().radius = 30f;
        editorCell.predefineOrder = Add<TextMesh>(Obj("PredefineOrder", cell.transform));

        GameObject palette = Obj("Palette", root, 0f, -600f);
        for (int id = 1; id <= 5; id++)
        {
            Add<EditorSelector>(Obj("Flower" + id, palette.transform, -300f + 60f * id, 0f)).flowerId = id;
        }
        Add<EditorSelDarkSector>(Obj("DarkSector", palette.transform, 60f, 0f));
        var frozen = Add<EditorSelAttribute>(Obj("Frozen", palette.transform, 120f, 0f));
        frozen.IsFrozen = frozen.UpdateFreeze = true;
        var frozenDouble = Add<EditorSelAttribute>(Obj("FrozenDouble", palette.transform, 180f, 0f));
        frozenDouble.IsFrozenDouble = frozenDouble.UpdateFreeze = true;
        Add<EditorSelBonusBall>(Obj("BonusContainer", palette.transform, 240f, 0f)).bonusType = BonusType.Bomb;
        Wake();
        GameScene.AddSpellEvent();
    }
}
