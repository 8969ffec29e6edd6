/*
 * Shows titled text chapters as ListView rows and keeps them in an ordered collection searchable
 * by title; each row's second column shows a size in Kb derived from the content length.
 */
using System;
using System.Windows.Forms;
using System.Collections;
namespace _brinomex.ViewMBook.UMD
{
	public class Chapter : ListViewItem
	{
		private string content;
		public Chapter(string title,string content):base(title)
		{ 
			// Collapses "\r\r\n" to "\r\n"; the size column uses the argument's length, e.g. 5000
			// characters gives "2 Kb".
			this.content = content.Replace("\r\r\n","\r\n");
			this.SubItems.Add(string.Format("{0} Kb", content.Length / 2048));
		}
		public string Content
		{ 
			get
			{
				return content;
			}
			set
			{ 
				content=value.Replace("\r\r\n","\r\n");
				// Relies on the size sub-item added by the constructor; here 5000 characters give
				// "4 Kb".
				this.SubItems[1].Text=string.Format("{0} Kb", content.Length / 1024);
					
			}
		}
	}


	public class ChapterCollection : CollectionBase
	{
		public int Add(Chapter chapter) 
		{ 
			return List.Add(chapter);
		}

		/// <summary>
		/// Linear search for the first row whose Text equals title exactly; -1 when none.
		/// </summary>
		public int IndexOf(string title) 
		{ 
			int idx = -1;
			for (int i=0;i<List.Count;i++)
			{ 
				if (this[i].Text == title)
				{ 
					idx = i;
					break;
				}
			}
			return idx;
		}
		public void Insert(int index, Chapter chapter) 
		{ 
			List.Insert(index,chapter);
		}

		public void Remove(string title) 
		{ 
			int idx = IndexOf(title);
			if (idx !=-1)
			{
				RemoveAt(idx);
			}
		}

		public Chapter this[int index] 
		{ 
			get 
			{ 
				return (Chapter) List[index];
			}
			set
			{ 
				List[index] = value;
			}
		}
		
	}
}
