/*
 * Keeps a static registry with one board per BoardType and tracks the smallest board z. It also
 * runs grow and shrink animations in stages. Grow groups boards by their effect's Order, and
 * GrowCurrentOrder starts the lowest group. Each board's completion callback removes that board
 * from its group. An emptied group starts the next group, and when no group is left
 * OnBoardsAppeared or OnBoardsDisappeared fires. Outside editor mode, the first grow starts when
 * the level has loaded and the fade is hidden. OnDestroy resets all static state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardsController : MonoBehaviourEx
{
	/// <summary>
	/// Holds one board per type; registering a second board of the same type replaces the first.
	/// </summary>
	private static Dictionary<Board.BoardType, Board> instances;
	/// <summary>
	/// Boards of the running grow or shrink that have not yet finished, keyed by their effect's
	/// Order; entries are removed as boards report completion.
	/// </summary>
	private static Dictionary<int, List<Board>> boardsToGrowInOrder = new Dictionary<int, List<Board>>();

	public static event Action OnBoardsAppeared;

	public static event Action OnBoardsDisappeared;

	/// <summary>
	/// Smallest z position among registered boards; seeded by the first registration and only ever
	/// lowered afterwards.
	/// </summary>
	public static float MinZ { get; private set; }

	private void Start()
	{
		if (!LevelEditor.IsEditorMode)
		{
			LevelsManager.OnLevelLoadedAndFadeWasHidden += OnLevelLoadedAndFadeWasHidden;
		}
	}

	private void OnLevelLoadedAndFadeWasHidden()
	{
		// Unsubscribed on the first call, so the automatic grow runs once for this controller.
		LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
		BoardsController.Grow(BoardGrowEffect.Direction.Grow);
	}

	public static void RegisterBoard(Board board)
	{
		// Instances is null at startup and again after OnDestroy, so the first board registered
		// after either one reseeds MinZ.
		if (instances == null)
		{
			instances = new Dictionary<Board.BoardType, Board>();
			BoardsController.MinZ = board.transform.position.z;
		}
		else if (BoardsController.MinZ > board.transform.position.z)
		{
			BoardsController.MinZ = board.transform.position.z;
		}
		instances[board.type] = board;
	}

	public static Board GetBoard(Board.BoardType type)
	{
		// Returns null both before any board has registered and for a type that has no board.
		if (instances == null)
		{
			return null;
		}
		if (instances.ContainsKey(type))
		{
			return instances[type];
		}
		return null;
	}

	public static List<Board> GetBoards()
	{
		return instances.DictionaryValueToList<Board.BoardType, Board>();
	}

	public static void InitForGrow(Board board)
	{
		List<Board> list = new List<Board>();
		list.Add(board);
		BoardsController.InitForGrow(list);
	}

	public static void InitForGrow(List<Board> boards = null)
	{
		// A null list means every registered board.
		if (boards == null)
		{
			boards = BoardsController.GetBoards();
		}
		for (int i = 0; i < boards.Count; i++)
		{
			boards[i].InitForGrow();
		}
	}

	public static void Grow(BoardGrowEffect.Direction direction, Board board)
	{
		List<Board> list = new List<Board>();
		list.Add(board);
		BoardsController.Grow(direction, list);
	}

	public static void Grow(BoardGrowEffect.Direction direction, List<Board> boards = null)
	{
		if (boards == null)
		{
			boards = BoardsController.GetBoards();
		}
		// A fresh dictionary discards groups left over from any earlier run.
		BoardsController.boardsToGrowInOrder = new Dictionary<int, List<Board>>();
		for (int i = 0; i < boards.Count; i++)
		{
			// Example: boards a and b with Order 0 and c with Order 1 give {0: [a, b], 1: [c]}; c
			// starts only after both a and b have reported completion.
			int order = boards[i].boardGrowEffect.Order;
			if (!BoardsController.boardsToGrowInOrder.ContainsKey(order))
			{
				BoardsController.boardsToGrowInOrder[order] = new List<Board>();
			}
			BoardsController.boardsToGrowInOrder[order].Add(boards[i]);
		}
		BoardsController.GrowCurrentOrder(direction);
	}

	private static void GrowCurrentOrder(BoardGrowEffect.Direction direction)
	{
		// Sorts keys each time because dictionary key order is not defined; an empty board list
		// makes orders[0] throw.
		List<int> orders = new List<int>(BoardsController.boardsToGrowInOrder.Keys);
		orders.Sort();
		int key = orders[0];
		List<Board> boards = BoardsController.boardsToGrowInOrder[key];
		for (int i = 0; i < boards.Count; i++)
		{
			if (direction == BoardGrowEffect.Direction.Grow)
			{
				// Each handler is attached before Grow, so a completion raised during Grow is
				// still seen; OnBoardAppeared and OnBoardDisappeared detach it again.
				boards[i].boardGrowEffect.OnBoardAppeared += OnBoardAppeared;
			}
			else
			{
				boards[i].boardGrowEffect.OnBoardDisappeared += OnBoardDisappeared;
			}
			boards[i].Grow(direction);
		}
	}

	public static void OnBoardAppeared(Board board)
	{
		board.boardGrowEffect.OnBoardAppeared -= OnBoardAppeared;
		BoardsController.BoardCompleteGrow(board, BoardGrowEffect.Direction.Grow, BoardsController.OnBoardsAppeared);
	}

	public static void OnBoardDisappeared(Board board)
	{
		board.boardGrowEffect.OnBoardDisappeared -= OnBoardDisappeared;
		BoardsController.BoardCompleteGrow(board, BoardGrowEffect.Direction.Shrink, BoardsController.OnBoardsDisappeared);
	}

	private static void BoardCompleteGrow(Board board, BoardGrowEffect.Direction direction, Action growEndEvent)
	{
		// Removes the finished board from its group. When the group is empty it is dropped, and
		// then either the next lowest Order starts or, with nothing left, growEndEvent fires once.
		int order = board.boardGrowEffect.Order;
		if (BoardsController.boardsToGrowInOrder[order].Contains(board))
		{
			BoardsController.boardsToGrowInOrder[order].Remove(board);
		}
		if (BoardsController.boardsToGrowInOrder[order].Count == 0)
		{
			BoardsController.boardsToGrowInOrder.Remove(order);
			if (BoardsController.boardsToGrowInOrder.Count == 0)
			{
				// The event is null when nothing has subscribed.
				if (growEndEvent != null)
				{
					growEndEvent();
				}
			}
			else
			{
				BoardsController.GrowCurrentOrder(direction);
			}
		}
	}

	public static int GetBoardTypePriority(Board.BoardType type)
	{
		// Main ranks 0, Top ranks 1, and any other type ranks -1.
		switch (type)
		{
		case Board.BoardType.Main:
			return 0;
		case Board.BoardType.Top:
			return 1;
		default:
			return -1;
		}
	}

	public static List<Board> GetBoardsByPriority()
	{
		List<Board> list = GetBoards();
		// Negating the comparison sorts in descending order, so Top (1) comes first, Main (0) next
		// and other types (-1) last.
		list.Sort((Board b1, Board b2) => -GetBoardTypePriority(b1.type).CompareTo(GetBoardTypePriority(b2.type)));
		return list;
	}

	/// <summary>
	/// Returns the ball at pos on the highest-priority board that has one, so a Top ball wins over
	/// a Main ball; returns null when no board has a ball there.
	/// </summary>
	public static Ball GetTheMostPriorityBallByPos(Vector2 pos)
	{
		List<Board> boardsByPriority = BoardsController.GetBoardsByPriority();
		for (int i = 0; i < boardsByPriority.Count; i++)
		{
			Ball ballByPos = boardsByPriority[i].GetBallByPos(pos);
			if (ballByPos != null)
			{
				return ballByPos;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike the priority lookup, this collects at most one ball per board, in the dictionary's
	/// own order.
	/// </summary>
	public static List<Ball> GetBallsByPos(Vector2 pos)
	{
		List<Ball> balls = new List<Ball>();
		List<Board> boards = BoardsController.GetBoards();
		for (int i = 0; i < boards.Count; i++)
		{
			Ball ballByPos = boards[i].GetBallByPos(pos);
			if (ballByPos != null)
			{
				balls.Add(ballByPos);
			}
		}
		return balls;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The static fields outlive this component, so they are reset here to keep boards and
		// handlers from one level out of the next.
		instances = null;
		BoardsController.boardsToGrowInOrder.Clear();
		BoardsController.OnBoardsAppeared = null;
		BoardsController.OnBoardsDisappeared = null;
		LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
	}
}
