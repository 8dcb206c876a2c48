using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Net;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace CyvoDor
{
	/// <summary>
	/// Klasa realizująca obsługę plików
	/// </summary>
	internal class FileIO
	{
		#region Deklaracje

		// Deklaracje biblioteczne do obsługi ikon systemowych
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szDisplayName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll")]
		private static extern IntPtr SHGetFileInfo(
			string pszPath, 
			uint dwFileAttributes, 
			ref SHFILEINFO psfi, 
			uint cbSizeFileInfo, 
			uint uFlags);

		// Deklaracje urlmon.DLL
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		[DllImport("urlmon.dll",EntryPoint="FindMimeFromData",CharSet=CharSet.Unicode)]
		private static extern int FindMimeFromData(IntPtr pBC,
			string pwzUrl,
			[MarshalAs(UnmanagedType.LPArray)] byte[] pBuffer,
			int cbSize,
			string pwzMimeProposed,
			int dwMimeFlags,
			ref string ppwzMimeOut,
			int dwReserved);

		// Deklaracje Win32API dla kodów ikon systemowych
		private enum IconSize : uint
		{
			Large = 0x0,   
			Small = 0x1
		};

		const uint SHGFI_ICON            = 0x100;
		const uint SHGFI_LARGEICON       = 0x0; 
		const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;

		// Tablica typów, które mogą być wykonywane w systemie
		static string [] executeFileExt = 
		{
			".EXE",
			".COM",
			".BAT",
			".REG",
			".JS",
			".MSI"
		};
		#endregion

		#region Metody statyczne

		/// <summary>
		/// Metoda umożliwia określenie ikony po typie pliku
		/// </summary>
		/// <param name="file">
		/// Obsługiwany plik
		/// </param>
		/// <param name="smallIcon">
		/// Wyznacza ikonę reprezentacji: true = mała, false = duża
		/// </param>
		public static Icon FileIcon(string file,bool smallIcon)
		{			
			SHFILEINFO shfi = new SHFILEINFO();

			string newFile = @"file" + FileExtension(file);

			if(smallIcon)
			{
				SHGetFileInfo(newFile,0,ref shfi,
					(uint)Marshal.SizeOf(shfi),
					(uint)IconSize.Small | SHGFI_ICON | SHGFI_USEFILEATTRIBUTES);
			}
			else
			{
				SHGetFileInfo(newFile,0,ref shfi,
					(uint)Marshal.SizeOf(shfi),
					SHGFI_LARGEICON | SHGFI_ICON |SHGFI_USEFILEATTRIBUTES);
			}

			// Zwróć kopię znalezionej ikony, zwalniając uchwyt powłoki
			Icon icon = (Icon)Icon.FromHandle (shfi.hIcon).Clone();
			DestroyIcon(shfi.hIcon);
			return icon;
		}

		/// <summary>
		/// Metoda pobiera format zawartości pliku na podstawie bajtów jej zawartości
		/// </summary>
		/// <param name="fileName">
		/// Plik z którego pobierane są postacie typu plików
		/// </param>
		/// <returns></returns>
		public static string FileMimeType(string fileName)
		{
			// Zwrócona wartość z API
			string result		= string.Empty;

			FindMimeFromData(IntPtr.Zero,
				fileName,
				null,
				0,
				null,
				0,
				ref result,
				0);

			if(result == string.Empty)
				return @"application/octet-stream";
			else
				return result;
		}

		// Metoda zwraca wartość sprawdzenia istnienia pliku
		public static bool FileExists(string file)
		{
			return File.Exists(file);
		}

		// Metoda zwraca ścieżkę dysku w postcai "C:\"
		public static string FilePathRoot(string file)
		{
			return Path.GetPathRoot(file);
		}

		// Metoda wyznaczania całej ścieżki bez nazwy pliku
		public static string FilePath(string file)
		{
			return Path.GetDirectoryName(file);
		}

		// Metoda pobiera nazwę pliku z pełnej ścieżki
		public static string FileName(string file)
		{
			return Path.GetFileName(file);
		}

		// Metoda pobiera nazwę pliku z ominięciem rozszerzenia
		public static string FileNameWithoutExtension(string file)
		{
			return Path.GetFileNameWithoutExtension(file);
		}

		// Metoda pobiera rozszerzenie pliku wraz z kropką - ".xxx")
		public static string FileExtension(string file)
		{
			FileInfo fi = new FileInfo(file);

			return fi.Extension;
		}

		/// <summary>
		/// Metoda testuje czy wskazany plik ma dołączony podpis
		/// </summary>
		/// <param name="file">
		/// Ścieżka do pliku
		/// </param>
		/// <returns>
		/// Prawda jeśli plik zawiera podpis, 
		/// fałsz - brak podpisu
		/// </returns>
		public static bool FileSigned(string file)
		{
			NecydaNiaApi crypto = new NecydaNiaApi();
			
			// Lista składników podpisu
			XmlNodeList signatures = crypto.XmlDSigSignatures(file);
			
			// Jeżeli brak podpisu
			if(signatures == null) 
				return false;

			// Jeżeli kolekcja podpisów zawiera składniki 
			// wykonanie jest kontynuowane	
			return (signatures.Count > 0) ? true : false;
		}

		/// <summary>
		/// Metoda sprawdza czy plik ma rozszerzenie, które może być wykonane w systemie
		/// </summary>
		/// <param name="file">
		/// Plik do weryfikacji
		/// </param>
		public static bool FileExecutable(string file)
		{
			// Status znalezienia na liście plików do zablokowania uruchomienia
			bool found = false;

			for(int i = 0;i < executeFileExt.Length;i ++)
			{
				found = (Path.GetExtension(file).ToUpper() == executeFileExt[i]) ? true : false;

				// Jeżeli plik będzie miał rozszerzenie ze zbędnej listy zostanie zakończone przeszukiwanie
				if(found) break;
			}

			return found;
		}

		/// <summary>
		/// Metoda otwiera plik w aplikacji skojarzonej z jego typem
		/// </summary>
		/// <param name="file">
		/// Adres pliku do wyświetlenia
		/// </param>
		public static void FileOpen(string file)
		{
			try
			{
				// Uruchomienie aplikacji skojarzonej do wyświetlenia pliku
				Process pr=new Process();
				pr.StartInfo.FileName = file;
				pr.Start();
			}
			catch
			{
				// Komunikacja w razie błędu odczytu
				string text = string.Format("Błąd wyświetlenia zawartości pliku {0}.\r\n"
					+ "Błędny plik lub brak zainstalowanej w systemie aplikacji skojarzonej z typem pliku."
					+ "\r\n\r\nZawartość pliku nie zostanie wyświetlona.",file);

				// Komunikaty błędu odczytu danych
				MessageBox.Show(text, @"Wyświetlanie zawartości dokumentu",
					MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
		}
		
		/// <summary>
		/// Metoda zapisuje plik w formacie UTF-8
		/// </summary>
		/// <param name="xmlDocument">
		/// Obszar roboczy XML - domyślnie Encoding = System Default - GPO Ansi
		/// </param>
		/// <param name="fileName">
		/// Plik docelowy do zapisania
		/// </param>
		public static bool FileXmlWrite(XmlDocument xmlDocument, string fileName)
		{
			// Utworzenie strumienia wyjściowego
			XmlTextWriter xmlFile		= new XmlTextWriter(fileName, 
				new UTF8Encoding(false));
			
			// Przechwycenie nieprawidłowości w tworzeniu pliku danych wyjściowych
			try
			{
				xmlDocument.WriteTo(xmlFile);
				xmlFile.Close();
				
				return true;
			}
			catch
			{
				if(xmlFile != null)
					xmlFile.Close();
				
				return false;
			}
		}

		/// <summary>
		/// Metoda pobiera dokument XML z wskazanego pliku
		/// </summary>
		/// <param name="fileName">
		/// Plik źródłowy reprezentacji XML
		/// </param>
		public static bool FileXmlRead(ref XmlDocument xmlDocument, string fileName)
		{
			// Utworzenie strumienia odczytu plików xml - wstępna weryfikacja
			XmlTextReader xmlFile = new XmlTextReader(fileName);

			// Blokada rozwiązywania zewnętrznych encji
			xmlFile.XmlResolver = null;

			try
			{
				xmlDocument.Load(xmlFile);
				xmlFile.Close();

				return true;
			}
			catch
			{
				if(xmlFile != null)
					xmlFile.Close();

				return false;
			}

		}

		/// <summary>
		/// Metoda weryfikuje prawidłowość przekazanego adresu URL
		/// </summary>
		/// <param name="url">
		/// Weryfikowany adres
		/// </param>
		/// <returns></returns>
		public static bool ValidUrl(string url)
		{
			// Status składni podanego adresu
			bool ok	= true;

			try
			{
				// Weryfikacja przekazanego adresu
				ok = (IsValidURL(IntPtr.Zero, url, 0) == 0) ? true : false;

				// Utworzenie URI jako testu poprawności adresu
				if(ok) new Uri(url);
			}
			catch
			{
				ok = false;
			}

			return ok;
		}

		// Metoda sprawdza czy plik nie zawiera niepożadanych znaków
		public static bool ValidFileName(string fileName)
		{
			// Ucięcie znaków obcych
			char[] illegalFilenameChars = {'\\', '/', '*', '?', '"', '<', 
											  '>', '|', '%', '&', ';', '@', 
											  '=', '+', '$', ',', ':', '#', 
											  '[', ']'};

			// Status testowania pliku
			bool valid = true;

			try
			{
				foreach(char illegal in illegalFilenameChars)
				{
					valid = (fileName.IndexOf(illegal) > -1) ? false : true;

					// Jeżeli plik nie jest poprawny zakańcza sprawdzanie
					if(!valid) break;
				}
				
				// Sprawdzenie czy pierwszy znak nie jest '#' - identyfikator w html
				if(valid)
				{
					if(fileName.StartsWith("#")) 
						valid = false;
				}

				// Sprawdzenie zgodności z ISO-8859-2 - co akceptowane przez Quavelio
				if(valid)
				{
					Byte[] sourceBytes = Encoding.Convert(Encoding.UTF8, 
						Encoding.GetEncoding("ISO-8859-2"),Encoding.UTF8.GetBytes(fileName));

					valid = Encoding.GetEncoding("ISO-8859-2").GetString(
						sourceBytes).Equals(fileName,StringComparison.CurrentCulture);
				}
			}
			catch
			{
				valid = false;
			}
	
			return valid;
		}

		/// <summary>
		/// Metoda pobiera plik ze wskazanego serwera
		/// </summary>
		/// <param name="url">
		/// Adres pobieranego pliku
		/// </param>
		/// <returns>
		/// Prawda, jeśli zasób został pobrany z serwera
		/// </returns>
		public static bool FileDownload(string url, ref byte[] data, WebProxy proxy)
		{
			// Bufor odczytu plików
			BufferedStream sr = null;

			try
			{
				// Utworzenie obiektu URI
				Uri uri = new Uri(url);

				// Utworzenie obiektu do pobrania zasobów
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);

				// Przypisanie serwera pośredniczącego
				webRequest.Proxy = proxy;

				// Metoda do wykorzystania przez protokół autoryzacji 
				// pakietu w serwrze HTTP
				webRequest.Method = "GET";

				// Odebranie odpowiedzi z serwera
				HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

				// Uchwycenie nagłówka odpowiedzi serwera
				sr = new BufferedStream (response.GetResponseStream ());

				// Dokładny odczyt zawartości zasobu do pobrania
				long length = response.ContentLength;

				if(length < 0 || length > int.MaxValue)
					throw new ProtocolViolationException("Content-Length");

				// Bufor narastający wraz z faktycznie odebranymi danymi
				MemoryStream buffer = new MemoryStream();
				byte[] chunk = new byte[8192];

				// Inicjacja długości pozostałej do pobrania
				long remaining = length;

				// Pobranie zawartości z serwera
				while(remaining > 0)
				{
					// Odebranie danych
					int read = sr.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));

					// Przedwczesne zakończenie strumienia
					if(read <= 0)
						break;

					buffer.Write(chunk, 0, read);

					// Wyliczenie pozostałej zawartości danych
					remaining -= read;
				}

				if(remaining != 0)
					throw new ProtocolViolationException("Content-Length");

				data = buffer.ToArray();

				//Opróżnienie i zamkniecie strumienia
				sr.Flush(); 
				sr.Close(); 

				return true;
			}
			catch
			{
				// Zakończenie strumieni w przypadku błędu
				if (sr != null)
				{
					sr.Flush(); 
					sr.Close();
				}

				return false;
			}
		}

		[DllImport("urlmon.dll")]
		private static extern Int32 IsValidURL(IntPtr pBC,
			[MarshalAs(UnmanagedType.LPTStr)] 
				string szURL,uint dwReserved); 

		#endregion
	}
}
