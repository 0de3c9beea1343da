/*
 * Shows short text messages stacked on screen, each sliding in and later retiring oldest-first,
 * while the screen holds at most maxMessages lines. ShowMessage either places a message right away
 * or, when the line budget is full, parks its text in m_messageQueue. Each Update retires the
 * front message once it is old enough and slides the next one up to the top slot. While that slide
 * runs, retirement and display of parked text both wait. Message objects are kept in a stack pool
 * for reuse, and every timestamp is read through CurrentTime, so a single timeMode governs all
 * timing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using lemon;

namespace flatHeroes {
	public class InGameMessageManager : MonoBehaviour {
		/// <summary>
		/// The first instance to wake takes this slot and initialises itself; any later instance is
		/// left without an Init call.
		/// </summary>
		private static InGameMessageManager ms_instance = null;

		// Classes and structs
		private class Message {
			/// <summary>
			/// Shared by all messages, so ids keep rising across pool reuse instead of restarting
			/// per message.
			/// </summary>
			private static int idCounter = 0;

			public Message(float size, FontType fontType) {
				textMesh = TextObject.GenerateObject(fontType).GetComponent<TextMesh>();
				// The font size stays fixed and on-screen size comes from the transform scale
				// instead, for example textSize 0.08 gives a scale of 0.08 on every axis.
				textMesh.fontSize = 50;
				textMesh.anchor = TextAnchor.UpperLeft;
				textMesh.alignment = TextAlignment.Left;
				textMesh.transform.localScale = Vector3.one * size;
			}

			public void Init(string text, float appearTime) {
				// Ids are reassigned on every reuse, so a pooled message never keeps its earlier
				// id.
				id = idCounter++;
				this.appearTime = appearTime;
				textMesh.name = "InGameMessage(" + text + ")";
				textMesh.color = StyleManager.Get().m_currentPalette.special;
				textMesh.text = text;
			}

			public int id;
			/// <summary>
			/// Counts wrapped lines and is overwritten only when ShowMessage wraps text (maxWidth
			/// &gt; 0).
			/// </summary>
			public int numLines = 1;
			public TextMesh textMesh;
			public float appearTime;
		}

		public class ShowMessageAction : Action {
			/// <summary>
			/// Step calls ShowMessage once and returns Stopped, so the message still obeys the
			/// queueing rules.
			/// </summary>
			public ShowMessageAction(InGameMessageManager target, string message) {
				m_target = target;
				m_message = message;
			}

			protected override ActionStatus Step() {
				m_target.ShowMessage(m_message);
				return ActionStatus.Stopped;
			}

			private InGameMessageManager m_target;
			private string m_message;
		}

		// Exported variables
		public FontType fontType = FontType.OpenSansLight;
		/// <summary>
		/// A budget of text lines, not of messages, counted through m_numLinesAccumulated.
		/// </summary>
		public int maxMessages = 10;
		public float initPosX = 0.8f;
		public float initPosY = 0.7f;
		public float maxWidth = -1;
		public Transform anchorTransform;
		public Vector3 m_offsetBetweenMessages = new Vector3(0, -6.5f, 0);
		public Vector3 appearOffset = new Vector3(50, 0, 0);
		public lemon.TimeMode timeMode;
		public float textSize = 0.08f;
		public bool messagesCanPush = false;
		Vector3 m_offsetExtraPerNewLine = new Vector3(0, -7, 0);

		// Parameters	
		public float timePerMessage = 2;
		public float minTimePerMessage = 0.5f;
		float m_moveInTime = 0.3f;
		float m_moveTopTime = 0.3f;
			
		// Members
		Stack<Message> m_messagePool;
		Queue<Message> m_messageList;
		Queue<string> m_messageQueue;
		Message m_lastMessage;
		/// <summary>
		/// Can go above maxMessages, because ShowMessage checks the budget only before a message is
		/// added: with 9 lines shown, a 4-line message brings the total to 13.
		/// </summary>
		int m_numLinesAccumulated;
		lemon.ActionList m_moveTopAction;
		PositionInterpolation m_moveTopInterpolation;
	
		// Basic MonoBehaviour functions
		void Awake() {
			if (ms_instance == null) {
				ms_instance = this;
				Init();
			}
		}

		public static InGameMessageManager Get() {
			return ms_instance;
		}

		public void Init() {
			m_messagePool = new Stack<Message>(maxMessages);
			m_messageList = new Queue<Message>(maxMessages);
			m_messageQueue = new Queue<string>();
			// The start and end of this interpolation and the transform it moves are set again in
			// Update before each run.
			m_moveTopInterpolation = new PositionInterpolation(transform, Vector3.zero, m_moveTopTime, Ease.OutBackLight);
			m_moveTopInterpolation.timeMode = timeMode;
			m_moveTopAction = new ActionList();
			m_moveTopAction.Add(m_moveTopInterpolation);
			m_moveTopAction.Add(new WaitAction(0.5f));
			m_moveTopAction.timeMode = timeMode;
		}

		void Update() {
			// Nothing retires or appears while the stack is still sliding up.
			if (!m_moveTopInterpolation.isActive) { 
				if (m_messageList.Count > 0) {
					Message m = m_messageList.Peek();
					float timeAge = CurrentTime() - m.appearTime;
					// A message retires after timePerMessage, or early after minTimePerMessage
					// when messagesCanPush is set and text is waiting or the line total is over
					// budget.
					if (timeAge > timePerMessage || 
						(messagesCanPush && timeAge > minTimePerMessage && (m_messageQueue.Count > 0 || m_numLinesAccumulated > maxMessages))) {
						m = m_messageList.Dequeue();
						m_numLinesAccumulated -= m.numLines;
						
						if (m_messageList.Count > 0) {
							Message mNext = m_messageList.Peek();
							if (anchorTransform != null) {
								// Each later message is a child of the one before it, so moving
								// this message to the top drags the rest of the stack with it.
								mNext.textMesh.transform.parent = anchorTransform;
								m_moveTopInterpolation.useLocalValues = true;
								m_moveTopInterpolation.Set(mNext.textMesh.transform.localPosition, m_offsetBetweenMessages);
							} else {
								mNext.textMesh.transform.parent = transform;
								m_moveTopInterpolation.useLocalValues = false;
								m_moveTopInterpolation.Set(mNext.textMesh.transform.position, GetTopMessagePosition());
							}
							m_moveTopInterpolation.Set(mNext.textMesh.transform);
							m_moveTopInterpolation.Execute();
						}
						PutMessageBackToPool(m);
					}
				}

				// Display new messages in the queue
				if (m_messageQueue.Count > 0 && m_numLinesAccumulated < maxMessages) {
					// Only one parked message is shown per frame.
					string m = m_messageQueue.Dequeue();
					ShowMessage(m);
				}
			}
		}

		// Clear
		public void Clear() {
			while (m_messageList.Count > 0) {
				Message m = m_messageList.Dequeue();
				PutMessageBackToPool(m);
			}
			// Text that is still waiting is dropped along with the messages on screen.
			m_numLinesAccumulated = 0;
			m_messageQueue.Clear();
		}

		// Display a message
		public void ShowMessage(string text) {
			// Messages that would start past the budget wait in the queue and are shown by Update
			// once lines free up.
			if (m_numLinesAccumulated >= maxMessages) {
				m_messageQueue.Enqueue(text);
				return;
			} 
			
			Message msg = GetMessageFromPool();
			msg.Init(text, CurrentTime());
			if (maxWidth > 0) {
				int r;
				StringUtils.WordWrapTextMesh(msg.textMesh, text, maxWidth, true, out r);
				msg.numLines = r;
			}
			// This is the local-offset path: the message hangs off the anchor or off the previous
			// message.
			if (m_messageList.Count > 0 || anchorTransform != null) {
				Vector3 offset = m_offsetBetweenMessages;
				if (m_lastMessage != null && m_messageList.Count > 0) {
					// Leaves room for the previous message's extra lines, for example 3 lines
					// gives (0,-6.5,0) + (0,-7,0)*2 = (0,-20.5,0).
					offset += m_offsetExtraPerNewLine * (m_lastMessage.numLines-1);
				}
				Vector3 appearStartOffset = offset + appearOffset;
				if (m_messageList.Count == 0) { 
					msg.textMesh.transform.parent = anchorTransform;
				} else {
					msg.textMesh.transform.parent = m_lastMessage.textMesh.transform;
				}
				PositionInterpolation interp = new PositionInterpolation(msg.textMesh.transform, appearStartOffset, offset, m_moveInTime, Ease.InOutSin);
				interp.timeMode = timeMode;
				interp.Execute();
				// Snaps to the start point right away so the message does not show where it was
				// parked (1000 on each axis) before the slide moves it.
				msg.textMesh.transform.localPosition = appearStartOffset;
			} else {
				Vector3 pos = GetTopMessagePosition();
				// On this world-space path appearOffset is scaled by textSize, for example
				// (50,0,0) * 0.08 = (4,0,0).
				Vector3 appearStartPosition = pos + appearOffset * textSize;
				msg.textMesh.transform.parent = transform;
				PositionInterpolation interp = new PositionInterpolation(msg.textMesh.transform, appearStartPosition, pos, m_moveInTime, Ease.InOutSin);
				interp.useLocalValues = false;
				interp.timeMode = timeMode;
				interp.Execute();
				msg.textMesh.transform.position = appearStartPosition;
			}
			m_numLinesAccumulated += msg.numLines;
			m_messageList.Enqueue(msg);
			m_lastMessage = msg;
		}

		Vector3 GetTopMessagePosition() {
			Camera cam = Camera.main;
			// The depth is two units less than the camera's distance from z = 0, for example a
			// camera at z = -10 gives 8.
			float zCam = -cam.transform.position.z - 2;
			// initPosX and initPosY are fractions of the screen, so 0.8 and 0.7 mean 80% of the
			// width and 70% of the height.
			return cam.ScreenToWorldPoint(new Vector3(initPosX * Screen.width, initPosY * Screen.height, zCam));
		}

		// Private functions and members
		Message GetMessageFromPool() {
			if (m_messagePool.Count > 0) {
				Message msg = m_messagePool.Pop();
				msg.textMesh.gameObject.SetActive(true);
				return msg;
			} 
			return new Message(textSize, fontType);
		}

		// Private functions and members
		float CurrentTime() {
			switch (timeMode) { 
			// Any mode other than Real uses game time.
			default:
			case TimeMode.Game:
				return Time.time;
			case TimeMode.Real:
				return Time.realtimeSinceStartup;
			}
		}

		void PutMessageBackToPool(Message message) {
			// Parked far away and switched off; GetMessageFromPool turns it back on.
			message.textMesh.transform.position = Vector3.one*1000;
			message.textMesh.gameObject.SetActive(false);
			m_messagePool.Push(message);
		}
	}
}
