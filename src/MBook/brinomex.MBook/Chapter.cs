/*
 * Holds the Paragraph items of one chapter, parsed from markup containing <p ...>...</p> elements,
 * and renders them back inside a <chapter> wrapper; Name is assigned from outside.
 */
using System;
using System.Collections;

namespace _brinomex.ViewMBook.NMD
{
	//章节 
	public class Chapter: CollectionBase
	{ 
		private string _name;

		public Chapter(string v)
		{ 
			解析(v);
		}
		public int Add(Paragraph paragraph)
		{ 
			return List.Add(paragraph);
		}

		public Paragraph this[int index]
		{ 
			get 
			{ 
				return (Paragraph) List[index];
			}
			set
			{ 
				List[index] = value;
			}
		}

		/// <summary>
		/// Takes the text between each "&lt;p " and the next "&lt;/p&gt;"; for &lt;chapter&gt;&lt;p
		/// type="txt"&gt;&lt;ref&gt;1&lt;/ref&gt;&lt;/p&gt; the Paragraph receives
		/// type="txt"&gt;&lt;ref&gt;1&lt;/ref&gt;.
		/// </summary>
		private void 解析(string v)
		{ 
			int m = v.IndexOf("<p ");
			int n=0;
			while (m>0)
			{ 
				m +=3;
				n = v.IndexOf("</p>",m);
				string item=v.Substring(m,n-m);
				this.Add(new Paragraph(item));
				m = v.IndexOf("<p ",n);
			}
		}

		public override string  ToString()
		{
			string str = string.Empty;
			foreach (Paragraph p in List)
			{ 
				str +=p.ToString();
			}
			str="<chapter>"+str+"</chapter>";
			return str;
		}

		public string Name
		{ 
			get 
			{ 
				return _name;
			}
			set 
			{ 
				_name=value;
			}
		}

	}
}
