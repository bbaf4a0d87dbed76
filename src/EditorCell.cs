/*
 * Editor grid cell that tracks which ball sits on it for each board type, and shows hover,
 * selection and placement-order feedback. Init wires the input sink's enter, exit, left-down and
 * right-down events to EditorSelector, which highlights the cell or creates and deletes elements
 * on it. Highlight is the visual response to that. The balls dictionary is filled through SetBall
 * by editor tools and by level loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EditorCell : MonoBehaviourEx
{
    public tk2dSprite sprite;
    public tk2dSprite selectedFrame;
    public TextMesh predefineOrder;
    public tk2dSprite predefineOrderMount;

    [NonSerialized]
    public GameObject mounted;

    /// <summary>
    /// Holds one entry per board type; GetBall gives null for a board type that was never set.
    /// </summary>
    protected Dictionary<Board.BoardType, Ball> balls = new Dictionary<Board.BoardType, Ball>();

    public Ball GetBall(Board.BoardType boardType)
    {
        if (balls.ContainsKey(boardType))
        {
            return balls[boardType];
        }
        return null;
    }

    public void SetBall(Ball newBall, Board.BoardType boardType)
    {
        balls[boardType] = newBall;
    }

    public void Init(bool outsideMaxRadius)
    {           
        InputSinkSafe.OnEnter += OnEnter;
        InputSinkSafe.OnExit += OnExit;
        InputSinkSafe.OnDown += OnDown;
        InputSinkSafe.OnRDown += OnRDown;
		sprite.color = outsideMaxRadius ? Color.gray : Color.white;
        sprite.SetAlpha(0.7f);
        sprite.GetComponent<Collider2D>().enabled = false;
        predefineOrderMount.scale = Vector3.one * 0.6f;
        predefineOrder.gameObject.SetActive(false);
        selectedFrame.SetAlpha(0);
    }

    public void InitInteractive()
    {
        sprite.SetAlpha(0);
        selectedFrame.SetAlpha(0);
    }

    void OnEnter(GameObject sender)
    {
        EditorSelector.HighlightItem(this, true);
	}

	void OnExit(GameObject sender) 
    {     
        EditorSelector.HighlightItem(this, false);
	}

    public void Highlight(bool active)
    {
        // Hovering raises the sprite to full alpha and shows the frame; leaving restores the 0.7
        // alpha that Init set.
        sprite.SetAlpha(active ? 1 : 0.7f);
        selectedFrame.SetAlpha(active ? 1 : 0);
    }

	void OnDown(GameObject sender)
    {
        EditorSelector.CreateSelectedElem(this);
    }

    void OnRDown(GameObject sender)
    {
        EditorSelector.DeleteSelectedElem(this);
    }

    public void SetPredefineOrder(int index, bool visible)
    {
        if(visible)
            predefineOrder.text = index.ToString();

        // The text is only rewritten when visible, and the label shows only for a positive index,
        // so SetPredefineOrder(0, true) hides it.
        predefineOrder.gameObject.SetActive(visible && index > 0);
    }
}
