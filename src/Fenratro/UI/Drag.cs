/*
 * Drag contracts: IDraggable covers the drag phases of a whole object. IItemDraggable covers the
 * same phases per item, passing an int index through events and matching handler methods.
 */
using System;

using UnityEngine.EventSystems;
using UnityEngine;


namespace Fenratro.UI
{
    public interface IDraggable
    {
        void BeginDrag();
        void Drag();
        void EndDrag();
    }

    public interface IItemDraggable
    {
        event Action<int> BeginDragItem;
        event Action<int> DragItem;
        event Action<int> EndDragItem;

        void OnBeginDragItem(int index);
        void OnDragItem(int index);
        void OnEndDragItem(int index);
    }
}
