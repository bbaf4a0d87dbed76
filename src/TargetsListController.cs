/*
 * Builds one TargetCounter per level target by cloning the template registered for the target's
 * type into a UITable. It then keeps the counters for batch updates and for lookup by flower id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static LevelModel;

public class TargetsListController : MonoBehaviourEx
{
    public UITable targetsTable;
    public CounterTemplate[] targetTemplates;

    protected List<TargetCounter> counters = new List<TargetCounter>();

    public List<TargetCounter> Counters { get { return counters; } }

    public void Init(List<MPGame.LevelTarget> targets)
    {
        targetsTable.sorting = UITable.Sorting.Alphabetic;
        for (int i = 0; i < targets.Count; i++)
        {
            CounterTemplate targetTemplate = GetTemplate(targets[i].TargetType);
            // Targets whose type has no template are skipped, so Counters can hold fewer entries
            // than there are targets.
            if (targetTemplate != null)
            {
                GameObject newCounter = GameObject.Instantiate(targetTemplate.Counter.gameObject);
                newCounter.SetActive(true);
                newCounter.transform.parent = targetsTable.transform;
                newCounter.transform.localPosition = Vector3.zero;
                newCounter.transform.localScale = Vector3.one;

                // The name ends in the target's index, for example "Counter_0", and the table
                // sorts its children by name.
                newCounter.name = targetTemplate.Counter.name + "_" + i;
                newCounter.GetComponent<TargetCounter>().Init(targets[i]);
                counters.Add(newCounter.GetComponent<TargetCounter>());
            }
        }
        // Repositions once, after all counters have been added.
        targetsTable.Reposition();
    }

    public void MakePixelPerfect()
    {
        // Rounds the controller's and each counter's local position with the Round extension.
        transform.localPosition = transform.localPosition.Round();
        for (int i = 0; i < counters.Count; i++)
        {
            counters[i].transform.localPosition = counters[i].transform.localPosition.Round();
        }
    }

    /// <summary>
    /// Animated update; UpdateCountersImmediate jumps each counter to its current count instead.
    /// </summary>
    public void UpdateCounters()
    {
        for (int i = 0; i < counters.Count; i++)
        {
            counters[i].UpdateCounter();
        }
    }

    public void UpdateCountersImmediate()
    {
        for (int i = 0; i < counters.Count; i++)
        {
            counters[i].UpdateCounterImmediate();
        }
    }

    public TargetCounter GetCounter(int flowerID)
    {
        for(int i=0; i<counters.Count; i++)
        {
            // Returns the first counter whose target accepts the flower id, or null; every counter
            // needs a non-null Target here.
            if(counters[i].Target.IsFlowerGoal(flowerID))
            {
                return counters[i];
            }
        }

        return null;
    }

    CounterTemplate GetTemplate(TargetModelType type)
    {
        for (int i = 0; i < targetTemplates.Length; i++)
        {
            // The first template with a matching type wins.
            if (targetTemplates[i].TargetType == type)
            {
                return targetTemplates[i];
            }
        }

        return null;
    }

    [Serializable]
    public class CounterTemplate
    {
        public TargetModelType TargetType;
        public TargetCounter Counter;
    }
}
