/*
 * Shows one character clip per proposal in a looping horizontal carousel that one finger drags and
 * that then settles on the nearest clip. Setup builds the clip list and id table from the proposal
 * manager, and Update must then run each frame to read touches, ease the position and lay out the
 * clips. Position is counted in slots: its integer part picks the focused clip and its fraction
 * drives placement, scale, tint and draw order.
 */
using UnityEngine;
using Classes;
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using DALTETEC.Math;

namespace pumpkin.ui
{
	public class CharactersSwiper : DisplayObjectContainer
	{
		/// <summary>
		/// Gets the newly selected proposal id, from EaseTo or from Update.
		/// </summary>
		public delegate void OnProposalChanged (int id);
		public OnProposalChanged onChanged;

		/// <summary>
		/// Slots per second, capping drag velocity and settling speed.
		/// </summary>
		private const float			maxVelocity			=	8.0f;
		private const float			smoothTime			=	0.15f;

		public bool					enabled				=	true;

		static float				screenSpace			=	960.0f;
		static Vector2				focusPosition		=	new Vector2(230.0f, 400.0f);
		static Vector2				minScale			=	Vector2.one * 0.5f;
		static Vector2				maxScale			=	Vector2.one * 0.95f;
		static Rect					dragArea;

		protected Dictionary<string, MovieClip> characters;
		protected MovieClip			charCopy;
		protected List<MovieClip>	list;
		protected int[]				proposalIds;

		/// <summary>
		/// Pixels per slot: dragging snapSpace pixels moves the position by one.
		/// </summary>
		protected float				snapSpace;
		protected int				prevIndex;
		protected int				prevSelIndex;

		/// <summary>
		/// Counted in slots from list[0]; while swiping it is kept in [0, n), where n excludes
		/// charCopy.
		/// </summary>
		protected float				currentPosition;
		protected float				velocity;
		protected bool				isSwiping;
		protected float				swipeStartPos;
		protected Vector2			swipeStartPt;
		protected Vector2			swipeEndPt;
		protected float				swipeMovement;

		protected int				dragFingerId		=	-1;

		/// <summary>
		/// While this is not -1, Update sends no onChanged.
		/// </summary>
		protected int				easeToIndex			=	-1;

		public bool					IsSwiping
		{
			get
			{
				return isSwiping;
			}
		}

		public bool					HasMoved
		{
			get
			{
				return (isSwiping && (swipeMovement >= 1.0f));
			}
		}

		/// <summary>
		/// The last slot (n-1) enters from the left: x = 230 - 322 * (1 - o), from -92 at o = 0 to
		/// the focus at o = 1; with c set it instead drifts right at twice the normal rate.
		/// </summary>
		protected Vector2			GetPosition (int i, float o, int n, bool c)
		{
			Vector2 pos;

			if (i == n - 1)
			{
				if (c)
					pos = (focusPosition + new Vector2(snapSpace * ((float)(i) + o * 2.0f), 0.0f));
				else
					pos = (focusPosition - new Vector2(focusPosition.x * 1.4f * (n - i - o), 0.0f));
			}
			else
				pos = (focusPosition + new Vector2(snapSpace * ((float)(i) + o), 0.0f));
			return pos;
		}

		public CharactersSwiper ()
		{
			characters = new Dictionary<string, MovieClip> ();

			charCopy = new MovieClip("Flash/hot_rod_challenge.swf:mcCharSpriteClass");
			charCopy.gotoAndStop(1);
			addChild(charCopy);
			for (int i = charCopy.totalFrames; i > 0; --i)
			{
				MovieClip mc = charCopy.newInstance();
				mc.gotoAndStop(i);
				addChild(mc);
				// Dictionary.Add throws on a repeated frame label.
				characters.Add(mc.currentLabel, mc);
			}

			list = new List<MovieClip> ();

			dragArea = new Rect (0.0f, 100.0f, screenSpace, 420.0f);
		}

		public void Setup (bool firstTime)
		{
			Reset();

			ProposalManager pMgr = GameCore.Instance.proposalManager;
			int i = pMgr.ProposalsCount();
			int id = pMgr.GetProposalId();
			proposalIds = new int[i];
			// Ids run upward from GetProposalId and wrap at the count, so 3 proposals starting at
			// 1 give 1, 2, 0, and only list[0] starts white.
			for (int j = 0; j < i; ++j)
			{
				proposalIds[j] = id;
				Debug.Log("--> " + pMgr.GetProposalById(id).character.id);
				MovieClip mc = characters[pMgr.GetProposalById(id).character.id];
				mc.visible = true;
				mc.setColorTransformChildren((j == 0) ? Color.white : Color.black);
				list.Add(mc);
				++id;
				if (id >= i)
					id = 0;
			}

			if (i > 1)
			{
				// For example, 3 proposals give 730 * 1.15 / 3, about 279.8 pixels per slot.
				snapSpace = (screenSpace - focusPosition.x) * 1.15f / (float)(i);
				charCopy.visible = true;
				// charCopy is an extra clip appended after the real ones so a character can show
				// on both sides while wrapping; the index wraps so that short lists stay in range.
				charCopy.gotoAndStop((list[(list.Count * 2 - 3) % list.Count] as MovieClip).currentFrame);

				charCopy.setColorTransformChildren(Color.black);

				list.Add(charCopy);
			}
			else
				snapSpace = 0.0f;

			prevIndex = 0;
			prevSelIndex = 0;

			currentPosition = 0.0f;
		}

		public void Reset ()
		{
			foreach (MovieClip mc in characters.Values)
				mc.visible = false;
			charCopy.visible = false;

			list.Clear();
			proposalIds = null;

			isSwiping = false;
		}

		protected void BeginSwipe (Vector2 point)
		{
			isSwiping = true;
			swipeStartPos = currentPosition;
			swipeStartPt = point;
			swipeEndPt = point;
			swipeMovement = 0.0f;
			velocity = 0.0f;
			easeToIndex = -1;
		}

		protected void UpdateSwipe (Vector2 point)
		{
			swipeMovement += Vector2.Distance(swipeEndPt, point);
			swipeEndPt = point;

			float oldPos = currentPosition;
			// Only horizontal movement counts: 140 pixels right at snapSpace 280 adds 0.5 slot.
			currentPosition = swipeStartPos + (swipeEndPt.x - swipeStartPt.x) / snapSpace;

			velocity = (currentPosition - oldPos) / TimeManager.Instance.MasterSource.DeltaTime;
			velocity = Mathf.Clamp(velocity, -maxVelocity, maxVelocity);
			if (Mathf.Abs(velocity) < 0.000001f)
				velocity = 0.0f;

			// For example, with 3 proposals -0.4 wraps to 2.6.
			float n = list.Count - 1;
			while (currentPosition < 0.0f)
				currentPosition += n;
			while (currentPosition >= n)
				currentPosition -= n;
		}

		protected void EndSwipe (Vector2 point)
		{
			// Velocity is kept, so Update's SmoothDamp glides on from the drag speed.
			isSwiping = false;
			swipeMovement = 0.0f;
		}

		protected void UpdateInputs ()
		{
			for (int i = 0, n = Input.touchCount; i < n; ++i)
			{
				Touch touch = Input.GetTouch(i);

				bool isCurrentFinger = (touch.fingerId == dragFingerId);

				switch (touch.phase)
				{
				case TouchPhase.Began:
					if (!isSwiping)
					{
						// Touch y grows upward, while dragArea is in top-down pixels.
						if (dragArea.Contains(new Vector2(touch.position.x, Screen.height - touch.position.y)))
						{
							dragFingerId = touch.fingerId;
							BeginSwipe(touch.position);
						}
					}
					break;
				case TouchPhase.Moved:
					if (isSwiping && isCurrentFinger)
						UpdateSwipe(touch.position);
					break;
				case TouchPhase.Stationary:
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if (isSwiping && isCurrentFinger)
					{
						dragFingerId = -1;
						EndSwipe(touch.position);
					}
					break;
				}
			}
		}

		public void EaseTo (int id)
		{
			// Setup must run first; ids outside the current set are ignored.
			int i = Array.IndexOf(proposalIds, id);
			if (i > -1)
			{
				easeToIndex = i;
				if (isSwiping)
					EndSwipe(swipeEndPt);
				if (onChanged != null)
					onChanged(id);
				// Presetting prevSelIndex keeps Update from announcing the same target again on
				// arrival.
				prevSelIndex = easeToIndex;
			}
		}

		public void Update ()
		{
			// n counts the real proposals since charCopy is last; a single proposal gives n = 0
			// and no touch input.
			int n = list.Count - 1;
			if (n == -1)
				return;
			if ((n > 0) && enabled)
				UpdateInputs();

			float s = (float)(n);

			if (!isSwiping)
			{
				int dest = Mathf.RoundToInt(currentPosition);
				if (dest >= n)
					dest -= n;
				bool reverse = false;

				if (easeToIndex >= 0)
					dest = easeToIndex;
				// A target more than one slot away is moved n past the nearer end to take the
				// short way: n = 4, position 0.2 and target 3 ease toward -1, and the wrap below
				// lifts the position back into [0, 4).
				if (Mathf.Abs(dest - Mathf.RoundToInt(currentPosition)) > 1)
				{
					if (dest > currentPosition)
						dest -= n;
					else
						dest += n;
					reverse = true;
				}

				currentPosition = Mathf.SmoothDamp(currentPosition, (float)dest, ref velocity, smoothTime, maxVelocity, TimeManager.Instance.MasterSource.DeltaTime);
				if (Mathf.Abs(currentPosition - (float)dest) < 0.000001f)
				{
					currentPosition = (float)dest;
					velocity = 0.0f;
				}
				if (Mathf.Abs(velocity) < 0.000001f)
					velocity = 0.0f;
				if (Mathf.Abs(currentPosition) < 0.000001f)
					currentPosition = 0.0f;

				if (reverse)
				{
					if (currentPosition < 0.0f)
						currentPosition += s;
					else if (currentPosition >= s)
						currentPosition -= s;
				}
			}

			int actualIndex = Mathf.FloorToInt(currentPosition);
			if (actualIndex != prevIndex)
			{
				// charCopy takes the frame of list[(a - 3) mod n] for floor a; for example, n = 4
				// and a = 1 give list[2].
				charCopy.gotoAndStop((list[(actualIndex + (list.Count - 1) * 2 - 3) % (list.Count - 1)] as MovieClip).currentFrame);
				prevIndex = actualIndex;
			}

			actualIndex = Mathf.RoundToInt(currentPosition);
			if (easeToIndex > -1)
			{
				if (actualIndex == easeToIndex)
					easeToIndex = -1;
			}
			else if (actualIndex != prevSelIndex)
			{
				prevSelIndex = actualIndex;
				// The modulo maps a rounded n, such as 3 of 3, back to proposalIds[0].
				if (onChanged != null)
					onChanged(proposalIds[actualIndex % proposalIds.Length]);
			}

			int n0 = Mathf.FloorToInt(currentPosition);
			float t = currentPosition - Mathf.Floor(currentPosition);

			int i = 0;
			foreach (MovieClip mc in list)
			{
				bool clamped = false;
				// Only charCopy reaches i >= n; it is placed as if 3 slots from focus, so n = 4
				// puts it in slot 3 alongside the real clip there.
				if ((n > 0) && (i >= n))
				{
					i = n0 - 3;
					clamped = true;
				}

				int j = n0 - i;
				if (j < 0)
					j += n;
				if (j >= n)
					j -= n;

				float v = t;

				Vector2 pos =GetPosition(j, v, n, clamped);

				mc.x = pos.x;
				mc.y = pos.y;

				// Entering clip: scale eases from 0.5 to 0.95 and tint from black to white as t
				// rises, and it is drawn on top from t = 0.5.
				if ((j == n - 1) && !clamped)
				{
					setChildIndex(mc, numChildren - ((v >= 0.5f) ? 1 : 2));
					mc.scaleX = DALTETECEasing.EaseInQuad(t, minScale.x, maxScale.x - minScale.x, 1.0f);
					mc.scaleY = DALTETECEasing.EaseInQuad(t, minScale.y, maxScale.y - minScale.y, 1.0f);
					mc.setColorTransformChildren(Color.Lerp(Color.white, Color.black, DALTETECEasing.EaseInQuad(t, 1.0f, -1.0f, 1.0f)));
				}
				else
				{
					// Focused clip: the reverse, dropping below the entering one at t = 0.5; the
					// copy only qualifies when n > 2.
					if ((j == 0) && (!clamped || (n > 2)))
					{
						setChildIndex(mc, numChildren - ((v >= 0.5f) ? 2 : 1));
						mc.scaleX = DALTETECEasing.EaseOutQuad(t, maxScale.x, minScale.x - maxScale.x, 1.0f);
						mc.scaleY = DALTETECEasing.EaseOutQuad(t, maxScale.y, minScale.y - maxScale.y, 1.0f);
						mc.setColorTransformChildren(Color.Lerp(Color.white, Color.black, DALTETECEasing.EaseOutQuad(t, 0.0f, 1.0f, 1.0f)));
					}
					else
					{
						mc.scaleX = minScale.x;
						mc.scaleY = minScale.y;
					}
				}

				++i;
			}
		}
	}
}
