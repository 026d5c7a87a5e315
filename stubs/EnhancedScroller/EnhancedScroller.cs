// Stand-in for EnhancedScroller (EnhancedUI.EnhancedScroller): a list that asks its delegate for every
// cell on ReloadData, builds and lays them out under itself, and keeps a normalized scroll position.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public virtual void RefreshCellView()
        {
        }
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType { easeInOutBack }

        public IEnhancedScrollerDelegate Delegate { get; set; }

        readonly List<EnhancedScrollerCellView> cells = new List<EnhancedScrollerCellView>();
        float normalizedScrollPosition;

        /// <summary>0 at the top of the list, 1 at its end.</summary>
        public float NormalizedScrollPosition
        {
            get => normalizedScrollPosition;
            set => normalizedScrollPosition = float.IsNaN(value) ? 0f : Mathf.Clamp01(value);
        }

        /// <summary>Replaces every cell with those the delegate gives, laid out by their sizes, then scrolls to the factor.</summary>
        public void ReloadData(float scrollPositionFactor = 0f)
        {
            if (Delegate == null) return;
            foreach (var old in cells) if (old != null) Destroy(old.gameObject);
            cells.Clear();
            float offset = 0f;
            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                var cell = Delegate.GetCellView(this, i, i);
                float size = Delegate.GetCellViewSize(this, i);
                if (cell != null)
                {
                    cell.transform.SetParent(transform, false);
                    cell.transform.localPosition = new Vector3(0f, -offset, 0f);
                    cell.gameObject.SetActive(true);
                    cells.Add(cell);
                }
                offset += size;
            }
            NormalizedScrollPosition = scrollPositionFactor;
        }

        public void RefreshActiveCellViews()
        {
            foreach (var cell in cells.ToList())
                if (cell != null && cell.gameObject.activeInHierarchy) cell.RefreshCellView();
        }

        /// <summary>A new cell made from the prefab, under this scroller.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab) => Instantiate(cellPrefab, transform);

        /// <summary>Scrolls straight to the data index; the tween is not played, jumpComplete is called at once.</summary>
        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.easeInOutBack, float tweenTime = 0f, Action jumpComplete = null)
        {
            int count = cells.Count;
            NormalizedScrollPosition = count > 1 ? dataIndex / (float)(count - 1) : 0f;
            jumpComplete?.Invoke();
        }
    }

    /// <summary>A thin list, indexable, as the scripts keep their cell data in.</summary>
    public class SmallList<T>
    {
        readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public T this[int index] => items[index];

        public void Add(T item) => items.Add(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public void Clear() => items.Clear();
    }
}
