/*
 * Contract for a menu window that is pushed, optionally as modal, and popped, and that is told of
 * escape, network errors and modal changes.
 */
using UnityEngine;
namespace EvviNex
{
    public interface IWindowMenu
    {
        void Push(bool isModal = false);
        void Pop();
        void OnEscapeBack();
        void OnNetworkError();
        void OnModalWindow(bool modalOpened = true);
    }
}
