/*
 * Gates Unity's legacy Input API behind static switches, so input can be turned off globally or
 * for the keyboard and mouse separately. Keyboard queries check KeyBoardEnabled and mouse queries
 * check MouseEnabled before asking Input; while disabled they return false, 0 or Vector3.zero. The
 * multi-key helpers combine GetKeyDown, GetKeyUp or GetKey over a list with AND or OR, and stop at
 * the first key that decides the result. Touch members pass straight through without any gating.
 * All the switches are static, so one caller disabling input affects every other caller.
 */
using UnityEngine;

namespace EvviNex
{
    public static class InputEx
    {
        static bool enabled = true;
        /// <summary>
        /// The setter copies the value into both device flags. For example, setting MouseEnabled to
        /// false and then Enabled to true turns the mouse back on.
        /// </summary>
        public static bool Enabled { get { return enabled; } set { enabled = value; KeyBoardEnabled = enabled; MouseEnabled = enabled; } }
        static bool keyBoardEnabled = true;
        /// <summary>
        /// The getter ANDs the device flag with Enabled, so the keyboard reads as disabled while
        /// input is off globally, even if its own flag is true.
        /// </summary>
        public static bool KeyBoardEnabled { get { return Enabled && keyBoardEnabled; } set { keyBoardEnabled = value; } }
        static bool mouseEnabled = true;
        public static bool MouseEnabled { get { return Enabled && mouseEnabled; } set { mouseEnabled = value; } }

        public static int touchCount
        {
            get { return Input.touchCount; }
        }

        public static Touch GetTouch(int index)
        {
            return Input.GetTouch(index);
        }

        public static bool multiTouchEnabled
        {
            get { return Input.multiTouchEnabled; }
            set { Input.multiTouchEnabled = value; }
        }

        /// <summary>
        /// True in the frame the key goes down and in every frame it stays held.
        /// </summary>
        public static bool GetKeyDownOrHeld(KeyCode key)
        {
            if (!KeyBoardEnabled)
                return false;
            return GetKeyDown(key) || GetKey(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            if (!KeyBoardEnabled)
                return false;
            return Input.GetKeyDown(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            if (!KeyBoardEnabled)
                return false;
            return Input.GetKeyUp(key);
        }

        public static bool GetKey(KeyCode key)
        {
            if (!KeyBoardEnabled)
                return false;
            return  Input.GetKey(key);
        }

        /// <summary>
        /// The modifier only has to be held, while key must go down in this frame; pressing both in
        /// the same frame also counts, because GetKey is already true in the press frame.
        /// </summary>
        public static bool GetKeyDownWithModifier(KeyCode keymodifier, KeyCode key)
        {
            if (!KeyBoardEnabled)
                return false;
            return Input.GetKey(keymodifier) && Input.GetKeyDown(key);
        }

        /// <summary>
        /// Every key must go down in the same frame, so a chord pressed across separate frames
        /// never returns true. If IsGreaterThanZero returns false, the loop never runs and the
        /// initial true is returned.
        /// </summary>
        public static bool GetKeysDownAND(params KeyCode[] keys)
        {
            if (!KeyBoardEnabled)
                return false;
            int keysLength = 0;
            bool areKeysPressed = true;
            if (keys.IsGreaterThanZero(out keysLength))
            { 
                for (int i = 0; i < keysLength; i++)
                {
                    if (!Input.GetKeyDown(keys[i]))
                    {
                        areKeysPressed = false;
                        break;
                    }
                }
            }
            return areKeysPressed;
        }

        /// <summary>
        /// Every key must be released in this same frame; the starting value of true is kept when
        /// no keys are checked.
        /// </summary>
        public static bool GetKeysUpAND(params KeyCode[] keys)
        {
            if (!KeyBoardEnabled)
                return false;
            int keysLength = 0;
            bool areKeysPressed = true;
            if (keys.IsGreaterThanZero(out keysLength))
            {
                for (int i = 0; i < keysLength; i++)
                {
                    if (!Input.GetKeyUp(keys[i]))
                    {
                        areKeysPressed = false;
                        break;
                    }
                }
            }
            return areKeysPressed;
        }

        /// <summary>
        /// Checks only that every key is currently held, no matter which frame each was pressed in,
        /// so it suits chords that are built up key by key.
        /// </summary>
        public static bool GetKeysAND(params KeyCode[] keys)
        {
            if (!KeyBoardEnabled)
                return false;
            int keysLength = 0;
            bool areKeysPressed = true;
            if (keys.IsGreaterThanZero(out keysLength))
            {
                for (int i = 0; i < keysLength; i++)
                {
                    if (!Input.GetKey(keys[i]))
                    {
                        areKeysPressed = false;
                        break;
                    }
                }
            }

            return areKeysPressed;
        }

        /// <summary>
        /// The OR variants start at false and return at the first match. When no keys are checked
        /// they return false, which is the opposite of the AND variants.
        /// </summary>
        public static bool GetKeysDownOR(params KeyCode[] keys)
        {
            if (!KeyBoardEnabled)
                return false;
            int keysLength = 0;
            bool isKeyPressed = false;
            if (keys.IsGreaterThanZero(out keysLength))
            {
                for (int i = 0; i < keysLength; i++)
                {
                    if (Input.GetKeyDown(keys[i]))
                    {
                        isKeyPressed = true;
                        break;
                    }
                }
            }
            return isKeyPressed;
        }

        /// <summary>
        /// True if any listed key is released in this frame.
        /// </summary>
        public static bool GetKeysUpOR(params KeyCode[] keys)
        {
            if (!KeyBoardEnabled)
                return false;
            int keysLength = 0;
            bool isKeyPressed = false;
            if (keys.IsGreaterThanZero(out keysLength))
            {
                for (int i = 0; i < keysLength; i++)
                {
                    if (Input.GetKeyUp(keys[i]))
                    {
                        isKeyPressed = true;
                        break;
                    }
                }
            }
            return isKeyPressed;
        }

        /// <summary>
        /// True while any listed key is held.
        /// </summary>
        public static bool GetKeysOR(params KeyCode[] keys)
        {
            if (!KeyBoardEnabled)
                return false;
            int keysLength = 0;
            bool isKeyPressed = false;
            if (keys.IsGreaterThanZero(out keysLength))
            {
                for (int i = 0; i < keysLength; i++)
                {
                    if(Input.GetKey(keys[i]))
                    {
                        isKeyPressed = true;
                        break;
                    }
                }
            }

            return isKeyPressed;
        }

        /// <summary>
        /// button is Unity's mouse index; the named helpers below use 0 for left, 1 for right and 2
        /// for middle.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            if (!MouseEnabled)
                return false;
            return Input.GetMouseButtonDown(button);
        }
        public static bool GetMouseButtonUp(int button)
        {
            if (!MouseEnabled)
                return false;
            return Input.GetMouseButtonUp(button);
        }
        public static bool GetMouseButton(int button)
        {
            if (!MouseEnabled)
                return false;
            return Input.GetMouseButton(button);
        }

        public static bool GetLeftMouseButtonDown()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButtonDown(0);
        }

        public static bool GetLeftMouseButtonUp()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButtonUp(0);
        }

        public static bool GetLeftMouseButtonHeld()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButton(0);
        }

        public static bool GetRightMouseButtonDown()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButtonDown(1);
        }

        public static bool GetRightMouseButtonUp()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButtonUp(1);
        }

        public static bool GetRightMouseButtonHeld()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButton(1);
        }

        public static bool GetMiddleMouseButtonDown()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButtonDown(2);
        }

        public static bool GetMiddleMouseButtonUp()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButtonUp(2);
        }

        public static bool GetMiddleMouseButtonHeld()
        {
            if (!MouseEnabled)
                return false;
            return GetMouseButton(2);
        }

        /// <summary>
        /// Every axis name is gated by MouseEnabled rather than KeyBoardEnabled, so an axis bound
        /// to keys also reads 0 when only the mouse is disabled.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (!MouseEnabled)
                return 0;
            return Input.GetAxis(axisName);
        }

        public static Vector3 mousePosition
        {
            get
            {
                // Vector3.zero is also the bottom-left screen corner, so the returned value alone
                // cannot tell a disabled mouse from a pointer in that corner.
                if (!MouseEnabled)
                    return Vector3.zero;
                return Input.mousePosition;
            }
        }
    }
}
