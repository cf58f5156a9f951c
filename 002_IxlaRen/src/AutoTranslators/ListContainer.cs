using System;
using System.Collections;
using System.Xml.Schema;
using System.Resources;
using System.Text.RegularExpressions;
using IxlaRen.Core_Structures;

namespace IxlaRen.AutoTranslators
{
	// ListContainner class
	// Can be inserted in ArrayList and be nested within itself using ArrayLists as
	// List property

	[Serializable]
	public class ListContainer
	{
		/// <summary>
		/// Each entry of List is expected to be a ListContainer for RemoveName, EqualsLC and the
		/// nested-list code to work.
		/// </summary>
		private ArrayList list; // list containing ListContainers	
		private object name;

		private ArrayList names;

		public ArrayList List
		{
			get
			{
				return list;
			}
		}

		public ArrayList Names
		{
			get
			{
				return names;
			}
		}

		public object Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
			}
		}

		// Constructor
		public ListContainer()
		{
			list = new ArrayList();
			names = new ArrayList();
		}

		/// <summary>
		/// Shallow copy: the clone shares the same List and Names ArrayLists, so a change through
		/// either shows in both.
		/// </summary>
		public ListContainer Clone()
		{
			return (ListContainer)this.MemberwiseClone();
		}
		
		/// <summary>
		/// Adding through these methods keeps List and Names index-aligned. Add(element) records ""
		/// as the name.
		/// </summary>
		public void Add(object element, object name)
		{
			list.Add(element);
			names.Add(name);
		}

		public void Add(object element)
		{
			list.Add(element);
			names.Add("");
		}

		// Retira el elemento element y devuelve la posicion
		public int RemoveElement(object element)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == element)
				{
					list.RemoveAt(i);
					names.RemoveAt(i);
					return i;
				}
			}
			return -1;
		}
		public void RemoveAt(int pos)
		{
			list.RemoveAt(pos);
			names.RemoveAt(pos);
		}

		// Retira el elemento con nombre name y devuelve la posicion
		public int RemoveName(object name)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (Equals(((ListContainer)list[i]).Name, name))
				{
					list.RemoveAt(i);
					names.RemoveAt(i);
					return i;
				}
			}
			return -1;
		}

		// Encuentra el elemento element y devuelve la posicion
		public int FindElement(object element)
		{
			return list.IndexOf(element);
		}
		/// <summary>
		/// Containers are equal when they have the same count and the same names in order, and each
		/// nested List holds elements with equal ToString values. Nested Names are not compared.
		/// </summary>
		public bool EqualsLC(ListContainer otherListContainer)
		{
			if (List.Count != otherListContainer.List.Count)
			{
				return false;
			}
			for (int j = 0; j < Names.Count; j++)
			{
				if (Names[j].ToString() != otherListContainer.Names[j].ToString())
				{
					return false;
				}
			}
			for (int i = 0; i < List.Count; i++)
			{
				ListContainer lc1 = ((ListContainer)List[i]);
				ListContainer lc2 = ((ListContainer)otherListContainer.List[i]);
				if (lc1.List.Count != lc2.List.Count)
				{
					return false;
				}
				for (int k = 0; k < lc1.List.Count; k++)
				{
					if (lc1.List[k].ToString() != ((ListContainer)otherListContainer.List[i]).List[k].ToString())
					{
						return false;
					}
				}
			}
			return true;
		}

		// Encuentra el elemento con nombre name y devuelve la posicion
		public int FindName(string name)
		{
			// ArrayList.IndexOf uses Equals, so string names match by value here, as in
			// RemoveName.
			return names.IndexOf(name);
		}
		/// <summary>
		/// Walks backwards so removals don't shift unvisited indices. Every Name must be a Regex,
		/// or the cast throws.
		/// </summary>
		internal void ClearExpressionsThatDoesNotContain(string divPattern)
		{
			for (int i = this.list.Count - 1; i >= 0; i--)
			{
				if (!((Regex)((ListContainer)this.list[i]).Name).ToString().Contains(divPattern))
				{
					this.list.RemoveAt(i);
					this.names.RemoveAt(i);
				}
			}
		}
	}
		// end class
}
