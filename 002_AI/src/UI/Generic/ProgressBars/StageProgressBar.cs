/*
 * Shows progress as a row of ProgressStage objects, one per step. Populate builds the row by
 * cloning _stagePrefab under this transform, optionally reusing _finalStageOverride as the last
 * stage. StepProgress and SetProgress then mark stages complete and call Complete once progress
 * reaches the quantity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Generic.ProgressBars
{
    internal sealed class StageProgressBar : ProgressBar
    {
        #region FIELDS

        [SerializeField] private bool _populateOnAwake = default;
        [SerializeField] private int _quantity = default;
        private int _progress = default;

        [SerializeField] private ProgressStage _stagePrefab = default;
        [SerializeField] private ProgressStage _finalStageOverride = default;

        private List<ProgressStage> _progressStages = new List<ProgressStage>();

        #endregion

        #region UNITY CALLBACKS
        
        private void Awake()
        {
            Initialize();
        }

        #endregion

        #region FUNCTIONS

        private void Initialize()
        {
            if(_populateOnAwake)
                Populate(_quantity);
        }

        internal void Populate(int quantity)
        {
            _complete = false;
            _quantity = quantity;
            _progress = 0;

            // Clear runs after _quantity is updated but only touches the old list. _progress is
            // reset above, so new stages start from zero.
            Clear();

            for (int i = 0; i < quantity; i++)
            {
                if(i == quantity-1 && _finalStageOverride != null) //NOTE: Route when removing from list, it is impossible to determine which path to take
                {
                    _progressStages.Add(_finalStageOverride);
                }
                else
                {
                    // The clone is activated explicitly, so the prefab may be an inactive
                    // template.
                    GameObject clone = Instantiate(_stagePrefab.gameObject, transform);
                    clone.SetActive(true);
                    ProgressStage stage = clone.GetComponent<ProgressStage>();
                    _progressStages.Add(stage);
                }
            }
        }

        protected override void Clear()
        {
            foreach (ProgressStage stage in _progressStages)
            {
                // The override stage is reused by every Populate, so it is the one stage that is
                // never destroyed.
                if(stage != _finalStageOverride) Destroy(stage.gameObject);
            }

            _progressStages = new List<ProgressStage>();
        }

        internal override void StepProgress()
        {
            // Clamped at _quantity. With 3 stages and progress 3, another step keeps progress at
            // 3, marks stage index 2 complete again and calls Complete again.
            _progress = Mathf.Min(_progress + 1, _quantity);
            _progressStages[_progress-1].InvokeByCompletionState(true);

            if(_progress == _quantity)
                Complete();
        }

        internal override void SetProgress(int value)
        {
            // Only the upper end is clamped. With 4 stages, SetProgress(2) marks stages 1 and 2
            // complete and stages 3 and 4 incomplete.
            value = Mathf.Min(value, _quantity);
            _progress = value;

            for(int i = 1; i < _progressStages.Count + 1; i++)
            {
                _progressStages[i-1].InvokeByCompletionState(i <= _progress);
            }

            if(_progress == _quantity)
                Complete();
        }

        protected override void Complete()
        {
            // _complete is set after the base raises the event, so listeners still see it as
            // false.
            base.Complete();
            _complete = true;
        }

        #endregion
    }
}
