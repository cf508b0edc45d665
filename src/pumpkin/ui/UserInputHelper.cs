using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.ui;

namespace pumpkin.ui
{
	public struct UserInputState
	{
		public bool 						lastWasDown;
		public DisplayObject 				lastMouseDown;
		public List<DisplayObject>			lastMouseDownStack;
		public DisplayObject 				currentMouseOver;
	}
	
	public class UserInputHelper
	{

		public Stage 						stage;
		
		public bool 						enableMouseOver = true;
		public bool 						enableEventStack = true;
		public bool 						debugInteraction = false;
		public bool							enabletouch = true;
		public bool							multitouch = true;
		public bool	 						enableMouse = true;
		
		protected Vector2 					lastMousePos;
		protected bool						lastTouchWasDown;
		
		protected Dictionary<int,UserInputState> m_InputState = new Dictionary<int,UserInputState>();

		
		public UserInputHelper (pumpkin.display.Stage stage)
		{
			this.stage = stage;
			
			m_InputState[0] = default(UserInputState);
			m_InputState[1] = default(UserInputState);
		}
		
		public virtual void handleUserInput()
		{
			
			if (stage == null) return;

			#if UNITY_IPHONE || UNITY_ANDROID
			enableMouse = false;
			#endif
			
			if (enableMouse && Input.touchCount == 0)
			{
				if(!m_InputState.ContainsKey(0)) m_InputState[0] = new UserInputState();
				handleMouseInputState(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y), Input.GetButton("Fire1"), 0);
			}
			
			if (enabletouch)
			{
				if(multitouch)
				{

					for (int i = 0; i < Input.touches.Length; i++) {

						Touch touch = Input.touches[i];

						Vector2 pos = touch.position;
						pos.y = Screen.height - pos.y;

						int fid = touch.fingerId;

						if(!m_InputState.ContainsKey(fid)) m_InputState[fid] = new UserInputState();
					
						if (touch.phase == TouchPhase.Began)
						{
							handleMouseInputState(pos, true, fid);
										
						}else if(touch.phase == TouchPhase.Ended){
							handleMouseInputState(pos, false, fid);
							m_InputState.Remove(fid);
						}else if(touch.phase == TouchPhase.Canceled){
							m_InputState.Remove(fid);
						}
	
					}
				}
				else
				{
					int li_TouchCount = Input.touchCount;
				
					if (li_TouchCount > 0)
					{
						Touch touch = Input.GetTouch(0);
					
						Vector2 pos = touch.position;
						pos.y = Screen.height - pos.y;
					
						handleMouseInputState(pos, true, 0);
						lastTouchWasDown = true;
					}
					else if (lastTouchWasDown)
					{
						handleMouseInputState(lastMousePos, false, 0);
						lastTouchWasDown = false;
					}
				}
				
			}
		}
		
		public virtual void handleMouseInputState (Vector2 mousePos, bool leftDown, int id)
		{
			if (stage == null) return;
			
			UserInputState state = m_InputState[id];
			stage.stageMouseX = mousePos.x;
			stage.stageMouseY = mousePos.y;
			DisplayObject mouseUpObject = null;
			DisplayObject objUnderMouse = stage.getObjectUnderPoint(mousePos);
						
			
			bool handled = false;
			if (objUnderMouse != null)
			{
				
				if (debugInteraction)
					Debug.Log ("objUnderMouse=" + objUnderMouse + ", name: " + objUnderMouse.name + ", currentMouseOver=" + state.currentMouseOver);

				bool triggerMouseOver = false;
				if (enableMouseOver)
				{
					if (objUnderMouse != state.currentMouseOver)
					{
						if (state.currentMouseOver != null)
						{
							state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_LEAVE, (Vector3)mousePos));
							triggerMouseOver = true;
						}
						else 
							triggerMouseOver = true;
					}
				}
				state.currentMouseOver = objUnderMouse;
			
				if (enableMouseOver && triggerMouseOver)
					state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_ENTER, (Vector3)mousePos));
				
				if (state.lastWasDown == false && leftDown)
				{
					//get the button that is mouse downed
					state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_DOWN, (Vector3)mousePos));
				
					state.lastMouseDown = state.currentMouseOver;
					state.lastMouseDownStack = _getParentStack(state.currentMouseOver);
				}
				else if (leftDown == false && state.lastWasDown)
				{
					state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_UP, (Vector3)mousePos));
					
					_handleMouseReleaseClick(state.lastMouseDown, state.currentMouseOver, mousePos, state.lastMouseDownStack);

					state.lastMouseDown = null;
					state.lastMouseDownStack = null;
					
					mouseUpObject = state.currentMouseOver;
				}
			}
			else
			{
				if (enableMouseOver == true && state.currentMouseOver != null)
					state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_LEAVE, (Vector3)mousePos));
				state.currentMouseOver = null;
			}
							
			
			//catch drags
			if (lastMousePos != mousePos && state.currentMouseOver != null)
				state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_MOVE, (Vector3)mousePos));
			
			if (leftDown == false)
			{
				if (state.currentMouseOver != null && state.lastWasDown && mouseUpObject != state.currentMouseOver)
				{
					state.currentMouseOver.fireEvent(createMouseEvent(state.currentMouseOver, MouseEvent.MOUSE_UP, (Vector3)mousePos));
				}
				
				state.lastMouseDown = null;
				state.lastMouseDownStack = null;
			}
			
			state.lastWasDown = leftDown;
			lastMousePos = mousePos;

			m_InputState[id] = state;
			stage.mouseOver = state.currentMouseOver;
		}

		protected virtual void _handleMouseReleaseClick(DisplayObject lastMouseDown, DisplayObject currentMouseOver, Vector2 mousePos, List<DisplayObject> lastMouseDownStack)
		{
			if (lastMouseDown == currentMouseOver)
				currentMouseOver.fireEvent(createMouseEvent(currentMouseOver, MouseEvent.CLICK, (Vector3)mousePos));
			else if(enableEventStack)
			{
				List<DisplayObject> stackOver = _getParentStack(currentMouseOver);
				if (stackOver != null && lastMouseDownStack != null)
				{
					for (int i=0; i<stackOver.Count;i++)
					{
						for (int j=0; j<lastMouseDownStack.Count; j++)
						{
							if (stackOver[i] == lastMouseDownStack[j])
							{
								currentMouseOver.fireEvent(createMouseEvent(currentMouseOver, MouseEvent.CLICK, (Vector3)mousePos));
								return;
							}
						}				
					}
				}
			}
			
		}
		
		protected List<DisplayObject> _getParentStack(DisplayObject obj)
		{
			List<DisplayObject> stack = new List<DisplayObject>();
			int i = 1024; 
			while (obj.parent != null && i-- > 0)
			{
				stack.Add (obj);
				obj = obj.parent;
			}
			return stack;			
		}
		
		protected virtual MouseEvent createMouseEvent(DisplayObject targetSpace, string type, Vector3 mouseStagePos)
		{
			MouseEvent evt = new MouseEvent(type, true, false); 
			evt.stageX = mouseStagePos.x;
			evt.stageY = mouseStagePos.y;
			
			return evt;
		}
		
		protected virtual MouseEvent createMouseEvent(DisplayObject targetSpace, string type, Touch touch)
		{
			MouseEvent evt = new MouseEvent(type, true, false); 
			
			return evt;
		}
		
	}
}
