/*
 * Declares the COM-visible, IUnknown-based contract through which clients set the watermark's
 * text, font, style, colour, size, opacity, angle, location and date/time stamps, apply it to a
 * file with AddWatermark, and read back an error code and description.
 */
using System;
using System.Runtime.InteropServices;

namespace TORSARA
{
	/// <summary>
	/// COM clients bind to this fixed GUID, so changing it breaks existing registrations.
	/// </summary>
	[Guid("3C16C7CA-EC0C-4395-8943-FFCDC3BFEEED")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface TORSARAInterface {
		[DispId(1)]
		bool InitLicense();

		[DispId(2)]
		bool AddWatermark(string sourceFile);
		//设置水印字体颜色
		[DispId(3)]
		void SetColor(int color);
		//设置水印字体大小
		[DispId(4)]
		void SetSize(int size);
		//设置水印字体内容 
		[DispId(5)]
		void SetText(string text);
		//设置水印字体
		[DispId(6)]
		void SetFont(string font);
		//设置水印显示位置
		[DispId(7)]
		void SetLocation(int location);
		//设置水印旋转角度
		[DispId(8)]
		void SetDirection(int angle);
		//设置水印字体格式
		[DispId(9)]
		void SetFontStyle(int style);
		//返回错误编号
		[DispId(10)]
		int GetErrorCode();
		//返回错误描述
		[DispId(11)]
		string GetErrorDescription();
		//设置显示日期
		[DispId(12)]
		void SetDateStamp(bool dateStamp);
		//设置显示时间
		[DispId(13)]
		void SetTimeStamp(bool timeStamp);
		//设置透明度
		[DispId(14)]
		void SetOpacity(int opacity);
	}
}
