/*
 * Lines up a list of MonoBehaviour objects in one step, placing each object's transform one offset
 * further along a direction than the previous one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{		
		public class PlaceDirectionAction<T> : Action where T:MonoBehaviour 
		{
			public  Vector3              startPosition;
			public  Vector3              placeDirection;
			/// <summary>
			/// Neither constructor sets this, so while it stays 0 every object is placed at
			/// startPosition.
			/// </summary>
			public  float                spaceBetweenObjects;

			public  List<T>              m_objectsList;
			
			public PlaceDirectionAction(List<T> objects)
			{
				SetObjects(objects);
			}

			public PlaceDirectionAction(List<T> objects, Vector3 startPosition, Vector3 placeDirection)
			{
				this.startPosition = startPosition;
				this.placeDirection = placeDirection;
				SetObjects(objects);
			}

			public void SetObjects(List<T> objects)
			{
				m_objectsList = objects;
			}

			protected override ActionStatus Step()
			{
				Vector3 pos = startPosition;
				// Offset is direction times spacing: start (0,0,0), direction (1,0,0) and spacing
				// 2 give x positions 0, 2 and 4. An empty list places nothing.
				Vector3 offset = placeDirection * spaceBetweenObjects;
				for (int i = 0, imax = m_objectsList.Count; i < imax;++i)
				{
					var obj = m_objectsList[i];
					obj.transform.position = pos;
					pos += offset;
				}
				return ActionStatus.Stopped;
			}
		}
}
