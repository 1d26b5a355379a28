/*
 * Static helpers for the forms framework. They cover console logging gated by consoleOut,
 * conversion of style strings (colors, px and pt sizes, numbers, booleans) and rectangle placement
 * for alignment and aspect-ratio fitting. AlignedRect returns one shared static Rect, so each call
 * overwrites the previous result. A caller that keeps the result must copy it before calling
 * again.
 */
using System;

namespace JalvoVan.Framework
{
	public class MUtils
	{
		static private Rect mTempRect = new Rect();

		public static bool consoleOut = false;

		/// <summary>
		/// 콘솔에 정보 출력
		/// </summary>
		/// <param name="title">레이블</param>
		/// <param name="message">메세지</param>
		public static void WriteLog( string title, string message )
		{
			if( !consoleOut ) return;

			System.Console.WriteLine( title.PadRight( 10 ) + message );
		}

		/// <summary>
		/// 콘솔에 예외 사항 출력
		/// </summary>
		/// <param name="title">레이블</param>
		/// <param name="e">예외</param>
		public static void WriteLog( string title, Exception e )
		{
			if( !consoleOut ) return;

			System.Console.WriteLine( title.PadRight( 10 ) + e.Message );
		}

		/// <summary>
		/// String 색상 값을 받아 int 색상 값으로 반환
		/// </summary>
		/// <param name="colorStr">문자열 색상 값</param>
		/// <returns>int 색상 값</returns>
		public static uint ToColor( string colorStr )
		{
			uint color = 0;

			// Color transparent
			if( colorStr.IndexOf( "transparent" ) != -1 )
			{
				return color;
			}

			// #AABBCC > AABBCC
			string temp = colorStr.Replace( "#", "" );

			if( temp.Length == 0 )
			{
				return color;
			}

			// Up to six hex digits get alpha 0xFF ORed in, so "#FF0000" becomes 0xFFFF0000. Longer
			// strings keep their own leading alpha byte, and non-hex text throws from
			// Convert.ToUInt32.
			if( temp.Length <= 6 )
			{
				color = Convert.ToUInt32( temp, 16 ) | 0xFF000000;
			}
			else
			{
				color = Convert.ToUInt32( temp, 16 );
			}

			return color;
		}


		//parsing coord funcs
		public static int ToCoord( string value )
		{
			// Only the text before "px" is parsed, so "12px" gives 12. Any other non-numeric text
			// throws from int.Parse. ToFont below does the same with "pt".
			int pos = value.IndexOf( "px" );
			if( pos != -1 )
			{
				value = value.Substring( 0, pos );
			}
			
			return int.Parse( value );
		}

		//parsing font funcs
		public static int ToFont( string value )
		{
			int pos = value.IndexOf( "pt" );
			if( pos != -1 )
			{
				value = value.Substring( 0, pos );
			}
			
			return int.Parse( value );
		}

		public static byte ToByte( string value )
		{
			return byte.Parse( value );
		}

		public static int ToInt( string value )
		{
			return int.Parse( value );
		}

		public static float ToFloat( string value )
		{
			return float.Parse( value );
		}

		public static bool ToBoolean( string value )
		{
			return bool.Parse( value );
		}

		public static Rect AlignedRect( int align, Rect rect, int measuredWidth, int measuredHeight )
		{
			int w = measuredWidth;
			int h = measuredHeight;
			int x = 0;
			int y = 0;

			// Center takes priority over right, and middle over bottom. With no flag set, the
			// content sits at the top-left. For example, with rect width 100, w 40 and
			// ALIGN_CENTER, x is 30 before rect.left is added.
			if( ( align & MStyle.ALIGN_CENTER ) != 0 )
			{
				x = ( rect.width() - w ) / 2;
			}
			else if( ( align & MStyle.ALIGN_RIGHT ) != 0 )
			{
				x = rect.width() - w;
			}

			if( ( align & MStyle.ALIGN_MIDDLE ) != 0 )
			{
				y = ( rect.height() - h ) / 2;
			}
			else if( ( align & MStyle.ALIGN_BOTTOM ) != 0 )
			{
				y = rect.height() - h;
			}
			
			x += rect.left;
			y += rect.top;

			mTempRect.set( x, y, x + w, y + h );

			return mTempRect;
		}

		/// <summary>
		/// An image smaller than the rect in both directions is centered at its natural size.
		/// Otherwise the direction with the larger ratio fills the rect and the other is scaled and
		/// centered, with coordinates starting at 0. For example, rect 200x100 and image 400x100
		/// give ratios 2 and 1, so the result is landscape: left 0, right 200, top
		/// (100-50)&gt;&gt;1 = 25, bottom 75.
		/// </summary>
		public static Rect AspectRatioRect( Rect rect, int cxImage, int cyImage )
		{
			Rect outRect = rect;
			float proportion1 = ( float )cxImage / outRect.width();
			float proportion2 = ( float )cyImage / outRect.height();
			bool isLandscape = false;

			//--------------------------------------
			//	작은 이미지는 가운데 정렬한다
			//--------------------------------------
			if( proportion1 > proportion2 ) isLandscape = true;

			if( proportion1 < 1.0f && proportion2 < 1.0f )
			{
				outRect.left = ( outRect.width() - cxImage ) >> 1;
				outRect.right = outRect.left + cxImage;
				outRect.top = ( outRect.height() - cyImage ) >> 1;
				outRect.bottom = outRect.top + cyImage;
			}
			else if( isLandscape )
			{
				outRect.right = outRect.width();
				outRect.left = 0;
				outRect.top = ( outRect.height() - ( int )( cyImage / proportion1 ) ) >> 1;
				outRect.bottom = outRect.top + ( int )( cyImage / proportion1 );
			}
			else
			{
				outRect.bottom = outRect.height();
				outRect.top = 0;
				outRect.left = ( outRect.width() - ( int )( cxImage / proportion2 ) ) >> 1;
				outRect.right = outRect.left + ( int )( cxImage / proportion2 );
			}

			return outRect;
		}
	}
}
