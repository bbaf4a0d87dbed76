using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Очень неявная логика
/// Класс контролирует что бы цвета не ложились в ряд больше чем maxFlowerSequence
/// </summary>
public class AntiFlowerSequence
{
    /// <summary>
    /// Runs longer than this value are blocked; values below 1 turn the check off in
    /// ControlSequence.
    /// </summary>
    protected int maxFlowerSequence;
    protected int lastID;
    protected int counter;

    /// <summary>
    /// Constructor находит в PlayerInfo переменную MaxFlowerSequence
    /// Если меньше 1 Removes won't check 
    /// </summary>
    public AntiFlowerSequence()
    {
        maxFlowerSequence = PlayerController.Instance.PlayerInfo.Settings.MaxFlowerSequence;
    }
    /// <summary>
    /// Controlls the sequence
    /// If there are less than 2 flowers, return original collection, you have no control over this situation!
    /// </summary>
    public List<Board.TypeCounter> ControlSequence(List<Board.TypeCounter> types)
    {
        if (maxFlowerSequence < 1)
        {
            return types;
        }

        if (types.Count < 2)
        {
            return types;
        }

        // Filtering only starts once the last ID has been dealt maxFlowerSequence times in a row;
        // with a limit of 2, after IDs 3,3 every type with ID 3 is dropped.
        if(counter<maxFlowerSequence)
        {
            return types;
        }

        // The input list is never modified; a filtered copy is returned, which can come back empty
        // if every entry shares lastID.
        List<Board.TypeCounter> collection = new List<Board.TypeCounter>();
        for (int i = 0; i < types.Count; i++)
        {
            if(types[i].ID!= lastID)
            {
                collection.Add(types[i]);
            }
        }
        return collection;
    }

    /// <summary>
    /// Если цвет совпадает, то счетчик увеличивается, если не совпадает, то обнуляется
    /// </summary>
    public void AddSequence(int id)
    {
        // lastID starts at 0, so a first id of 0 continues the run instead of starting a new one.
        if(id!= lastID)
        {
            counter = 0;
            lastID = id;
        }

        counter++;
    }
}
