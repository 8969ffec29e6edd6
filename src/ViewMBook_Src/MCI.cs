using System;
using System.Runtime.InteropServices; 
using System.Text; //Stringbuilder 
using System.Windows.Forms; 

namespace _brinomex.ViewMBook{ 
   //clsMCI class definition 
   #region 类 clsMCI
   public class clsMCI 
   { 
      //'API for MCI Control 
		#region API for MCI Control
      //Declaration for MCI SendString 
      [DllImport("winmm.dll")] 
      private static extern int mciSendString( 
         string lpstrCommand, 
         StringBuilder lpstrReturnString, 
         int uReturnLength, 
         IntPtr hwndCallback 
         ); 

      //Declaration for MCI GetErrorString 
      [DllImport("winmm.dll")] 
      private static extern int mciGetErrorString( 
         int fdwError, 
         StringBuilder lpszErrorText, 
         int cchErrorText 
         ); 
		#endregion

		#region "Iternal Procedures&Functions"
		//internally procedure to send command 
		#region 函数 SendCommand
		private void SendCommand(string stCommand) 
		{		
			// 变量声明
			int lngReturn;
			// Return buffers hold 256 characters, matching the length passed to both calls. A
			// nonzero result is shown in a message box, not thrown.
			StringBuilder stReturnString; 
			stReturnString = new StringBuilder(256); 
			StringBuilder stError = new StringBuilder(256);
			// 执行发送MCI指令的方法
			lngReturn = mciSendString(stCommand,stReturnString,256,IntPtr.Zero);
			// 判断是否执行成功
			if(lngReturn!=0)
			{
				// 失败则读取错误信息
				mciGetErrorString(lngReturn,stError,256);
				// 显示错误信息
				System.Windows.Forms.MessageBox.Show(stError.ToString(),"MCI_Error:" + lngReturn.ToString(),MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}
		#endregion

		#region 函数 ValidateAndTrimFileName
		# region 函数说明
		/// <summary>
		/// 将文件名转换为短文件名/长文件名
		/// 
		/// 参数:
		/// Path:          传入的短/长文件名
		/// ConvertToLong: 指定如何转换,如果为真则用长文件名，False的话用短文件名
		/// 返回值:        返回经过转换的结果
		/// </summary>
		#endregion
		private string ValidateAndTrimFileName(
			string Path, 
			bool   ConvertToLong)

		// 转换文件路径为符合MCI要求的短/段文件名格式
		{
			// 如果要转换为长文件名
			if(ConvertToLong)
			{
				// 直接返回传入的
				return Path;
			}
			// 否则转换为短文件名
			else
			{
				// The result of GetShortPathName is not checked; if the call fails, the buffer
				// stays empty and an empty name is returned.
				StringBuilder shortFileName = new StringBuilder(Path.Length * 2);
				// 获取这个文件的短路径
				GetShortPathName(Path,shortFileName,(uint)(Path.Length * 2));
				// 返回
				return shortFileName.ToString();
			};
		}
		#endregion

		#endregion
		//IsSupported -> test if the file is supported by windows 
		#region 函数 IsSupported
		public bool IsSupported(string filename) 
		{			
			// 获取扩展名
			string ext = System.IO.Path.GetExtension(filename);
			// 如果扩展名是MP3
			if(ext.ToUpper() == ".MP3")

			{
				// Only the .mp3 extension passes, in any case.
				return true;
			}
			// 否则不支持
			return false;
		}
		#endregion

      //internally variables 
		#region 相关变量定义

		/// <summary>
		/// 用于标识当前对象(即打开的媒体)的别名
		/// </summary>
		private string m_Alias;
		/// <summary>
		/// 表示操作错误时的错误编号
		/// </summary>
		private int m_Error;

		/// <summary>
		/// 表示打开媒体文件的全名，包含相对路径或全路径，也包含文件名
		/// </summary>
		private string m_FileName;
		/// <summary>
		/// 表示接收系统消息的窗体的句柄
		/// </summary>
		private int m_DesHwnd;
      #endregion 

		#region API for function GetShortPathName
      //Declaration for long path>>short path (from Filename) 
      [DllImport("kernel32.dll",CharSet=CharSet.Ansi)] 
      static extern int GetShortPathName( 
         [In] [MarshalAs(UnmanagedType.LPTStr)] string lpszLongPath,
         [Out] [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszShortPath, 
         uint cchBuffer ); 
		#endregion

		#region 属性

		#region 属性 FileName
		#region 属性说明
		/// <summary>
		/// 文件名属性
		/// </summary>
		#endregion
		public string FileName 
		{ 
			set 
			{ 
				// 如果不支持则抛出异常
				if (IsSupported(value) == false) 
				{
					// Throws before storing, so FileName keeps its old value.
					throw(new ApplicationException("ENG ONLY MP3 format Supported!"));
				}
				// 赋值
				m_FileName = value; 
				// open 
				if(m_FileName!="") 
				{ 
					// 关闭可能已打开的MCI设备，尚未打开时不提示错误
					mciSendString("close " + m_Alias, null, 0, IntPtr.Zero);
					// 打开MCI设备
					SendCommand("open \"" + ValidateAndTrimFileName(m_FileName,false) + "\" alias " + m_Alias); 
				} 
			}//set
			get 
			{ 
				return m_FileName; 
			}//get
		}
		#endregion

		#region 属性 Alias
		#region 属性说明
		/// <summary>
		/// 标识属性
		/// </summary>
		#endregion
		public string Alias 
		{ 
			get{ return m_Alias;} 
			set{ m_Alias = value;} 
		}		
		#endregion

		#region 属性 Error
		#region 属性说明
		/// <summary>
		/// 错误属性
		/// </summary>
		#endregion
		public int Error 
		{ 
			// SendCommand never writes Error; failures show only as message boxes.
			get{ return m_Error;} 
			set{ m_Error = value;} 
		}
		#endregion

		#region 属性 DesHwnd
		#region 属性说明
		/// <summary>
		/// 消息接收属性
		/// </summary>
		#endregion
		public int DesHwnd 
		{ 
			// Stored only; every command here passes IntPtr.Zero as the callback window.
			get{ return m_DesHwnd;} 
			set{ m_DesHwnd = value;} 
		}
		#endregion

		#endregion

		#region 构造函数
		#region 构造方法 clsMCI()
		public clsMCI(){} 
		#endregion

		#region 构造析构  ~clsMCI()
		~clsMCI()
		{
			// 停止可能正在播放MP3
			SendCommand("stop " + this.Alias);
			// Stops playback when collected; the device stays open, and only StopT closes it.
			Stop();
		}
		#endregion

		#region 构造方法  clsMCI(string Filename,string Alias,int DesHwnd)
		//constructor 
		public clsMCI(string Filename,string Alias,int DesHwnd) 
		{ 
			// 赋值属性
			this.Alias = Alias; 
			// Alias is set first because the FileName setter builds the open command with it.
			this.FileName = Filename; 
			this.DesHwnd = DesHwnd; 
		} 		
		#endregion
		#endregion

		#region 方法
		#region 方法 play
		#region 方法说明
		/// <summary>
		/// MP3文件播放方法
		/// </summary>		
		#endregion
		public void play() 
		{ 
			// 播放
			SendCommand("play " + m_Alias); 
		} 
		#endregion

		#region 方法 Stop
		#region 方法说明
		/// <summary>
		/// MP3文件停止播放方法
		/// </summary>		
		#endregion
		public void Stop() 
		{ 
			// 停止播放
			SendCommand("stop " + m_Alias); 
		} 
		#endregion

		#region 方法 StopT
		#region 方法说明
		/// <summary>
		/// 试停止帮助方法
		/// </summary>		
		#endregion
		public void StopT() 
		{ 
			// 关闭MCI设备
			SendCommand("close " + m_Alias); 
		} 
		#endregion

		#endregion

   }//End clsMCI class 
	#endregion
}//End Namespace 
