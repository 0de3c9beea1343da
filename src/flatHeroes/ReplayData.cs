/*
 * Serializable base class whose two virtual hooks do nothing here, so subclasses override them to
 * prepare or restore their data around serialization.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

namespace flatHeroes
{
	[System.Serializable]
	public class ReplayData
	{
		public ReplayData() { }

		public virtual void BeforeSerializeIn()
		{
			
		}

		public virtual void AfterSerializeOut()
		{

		}
	}
}
