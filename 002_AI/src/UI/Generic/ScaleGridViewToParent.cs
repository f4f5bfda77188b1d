/*
 * Stretches a GridLayoutGroup's cells vertically so that all rows together fill the parent
 * RectTransform's height, once on Awake, in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Generic
{

    [ExecuteInEditMode]
    internal sealed class ScaleGridViewToParent : MonoBehaviour
    {
        GridLayoutGroup _gridLayoutGroup;

        // Use this for initialization
        void Awake()
        {
            _gridLayoutGroup = this.gameObject.GetComponent<GridLayoutGroup>();
            Scale();
        }

        void Update()
        {
        }

        void Scale()
        {
            int rows = 0;
            if(_gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                // Ceiling division: 7 children with 3 fixed columns gives (7+3-1)/3 = 3 rows.
                rows = (this.gameObject.transform.childCount + _gridLayoutGroup.constraintCount - 1) / _gridLayoutGroup.constraintCount;
            }
            if(_gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                rows = _gridLayoutGroup.constraintCount;
            }
            // A flexible constraint, or fixed columns with no children, leaves rows at 0, so the
            // cell size is kept instead of dividing by zero.
            if(rows == 0)
            {
                return;
            }


            var size = _gridLayoutGroup.cellSize; 
            size.y = ((RectTransform)this.gameObject.transform.parent).rect.height / rows;
            _gridLayoutGroup.cellSize = size;
        }
    }
}
