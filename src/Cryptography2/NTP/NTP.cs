using System;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using TimeZone;

namespace Cryptography2.NTP
{
	/// <summary>
	/// Klasa obsługująca serwer czasu RFC-2030 (SNTP v4)
	/// </summary>
	internal class NTP
	{
		#region Dane prywatne

		// Status synchronizacji z serwerem NTP
		private bool status=true;

		// Zapytanie w formacie RFC-2030 SNTPv4
		private byte[] ntpMessage = new byte[ntpMessageLength];

		// Długość odpowiedzi SNTP
		const int ntpMessageLength=48;

		// Stały numer portu UDP obsługujący połączenia NTP
		const int udpPortNumber=123;

		// Adres serwera NTP w wariancie IPv4
		private string serverAddress;

		// Określa, czy zegar lokalny ma być zsynchronizowany
		private bool synchronizeLocalClock;

		// Wymagania wersji obsługiwanego protokołu SNTP (3 lub 4)
		private int  versionNumber;

		// Struktura SYSTEMTIME do wykorzystania przy ustawianiu zegara 
		// lokalnego
		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEMTIME 
		{
			public short year;                
			public short month;
			public short dayOfWeek;
			public short day;
			public short hour;
			public short minute;
			public short second;
			public short milliseconds;
		}

		// Funkcja - procedura biblioteki W2K/NT do ustawiania zegara 
		// lokalnego
		[DllImport("kernel32.dll",SetLastError = true,
			CallingConvention = CallingConvention.StdCall)]
		static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);

		// Wyliczenie obszarów informacji o pakiecie SNTP
		private enum DataOffset
		{
			ReferenceIdentifier = 12,
			ReferenceTimestamp = 16,
			OriginateTimestamp = 24,
			ReceiveTimestamp = 32,
			TransmitTimestamp = 40
		}

		// Czas indeksu połączenia zakończonego sukcesem
		private DateTime destinationTimestamp;

		#endregion

		#region Typy wyliczeniowe

		/// <summary>
		/// Wskaźnik sekundy przestępnej
		/// </summary>
		public enum leapIndicator : byte
		{
			NoWarning = 0,
			LastMinuteHas61Sec = 1,
			LastMinuteHas59Sec = 2,
			AlarmCondition = 3
		}

		/// <summary>
		/// Tryb pracy protokołu
		/// </summary>
		public enum mode : int
		{
			Reserwed = 0,
			SymmetricActive = 1,
			SymmetricPassive = 2,
			Client = 3,
			Server = 4,
			Broadcast = 5,
			ReservedNtpControlMessage = 6,
			ReservedPrivateUse = 7
		}

		/// <summary>
		/// Poziom serwera
		/// </summary>
		public enum stratum : uint
		{
			Unspecified = 0,
			PrimaryReference = 1,
			SecondaryReference = 2,
			Reserved = 3
		}

		#endregion
		
		#region Pola dostępu

		/// <summary>
		/// Status synchronizacji
		/// </summary>
		public bool Status
		{
			get 
			{
				return status;
			}
		}

		/// <summary>
		/// Czas zakończenia synchronizacji
		/// </summary>
		public DateTime DestinationTimestamp
		{
			get
			{
				return destinationTimestamp;
			}
		}

		#endregion

		#region Metody publiczne
		
		/// <summary>
		/// Konstruktor klasy SNTP
		/// </summary>
		/// <param name="serwerAddress">
		/// Adres serwera w formacie IPv4 lub nazwa serwera
		/// </param>
		/// <param name="versionNumber">
		/// Wymagana wersja protokołu: 3 lub 4
		/// </param>
		/// <param name="synchronizeLocalClock">
		/// Określa, czy zegar lokalny ma być zsynchronizowany
		/// </param>
		public NTP(string serwerAddress,int versionNumber,bool synchronizeLocalClock)
		{
			// Inicjacja składowych
			this.serverAddress=serwerAddress;
			this.versionNumber = versionNumber;
			this.synchronizeLocalClock = synchronizeLocalClock;
		}

		/// <summary>
		/// Status synchronizacji
		/// </summary>
		/// <returns>
		/// Typ leapIndicatior reprezentujący status synchronizacji
		/// </returns>
		public leapIndicator LeapIndicator()
		{
			leapIndicator result;
			switch(ntpMessage[0] >> 6)
			{
				case 0:
					result = leapIndicator.NoWarning;
					break;
				case 1:
					result = leapIndicator.LastMinuteHas61Sec;
					break;
				case 2:
					result = leapIndicator.LastMinuteHas59Sec;
					break;
				default:
					result = leapIndicator.AlarmCondition;
					break;
			}
			return result;
		}

		/// <summary>
		/// Pobranie numeru wersji protokołu z odpowiedzi serwera NTP
		/// </summary>
		/// <returns></returns>
		public int VersionNumber()
		{
			return (ntpMessage[0] & 0x38) >> 3; // Izolacje bitów 00111000 
				//i wyliczenie wartości na podstawie maski prawostronnej
		}

		/// <summary>
		/// Pobranie trybu pracy z odpowiedzi serwera
		/// </summary>
		public mode Mode()
		{
			mode result = mode.ReservedPrivateUse;
			switch(ntpMessage[0] & 0x7) // Izolacja 3 bitów.
			{
				case 0:
					result = mode.Reserwed;
					break;
				case 1:
					result = mode.SymmetricActive;
					break;
				case 2:
					result = mode.SymmetricPassive;
					break;
				case 3:
					result = mode.Client;
					break;
				case 4:
					result = mode.Server;
					break;
				case 5:
					result = mode.Broadcast;
					break;
				case 6:
					result = mode.ReservedNtpControlMessage;
					break;
			}
			return result;
		}

		/// <summary>
		/// Typ serwera
		/// </summary>
		/// <returns></returns>
		public stratum Stratum()
		{
			stratum result;
			switch(ntpMessage[1])
			{
				case 0:
					result = stratum.Unspecified;
					break;
				case 1:
					result = stratum.PrimaryReference;
					break;
				default:
					result = (ntpMessage[1] <= 15) ? 
						stratum.SecondaryReference : stratum.Reserved;
					break;
			}
			return result;
		}

		/// <summary>
		/// Metoda oblicza interwał pomiędzy sesjami
		/// </summary>
		/// <returns>
		/// Interwał pomiędzy sesjami w sekundach
		/// </returns>
		public int PollInterval()
		{
			return (int)Math.Pow(2,ntpMessage[2]);
		}

		/// <summary>
		/// Metoda oblicza dokładność w milisekundach ustalonych na zegarze
		/// </summary>
		/// <returns>
		/// Dokładność zegara w milisekundach
		/// </returns>
		public double Precision()
		{
			return 1000 * Math.Pow(2,(sbyte)ntpMessage[3]);
		}
		
		/// <summary>
		/// Metoda zwraca całkowity czas opóźnienia w milisekundach 
		/// do obsługiwanego serwera pierwotnego
		/// </summary>
		/// <returns></returns>
		public double RootDelay()
		{
			return 1000 * (((ntpMessage[4] << 24) | (ntpMessage[5] << 16) |
				(ntpMessage[6] << 8) | ntpMessage[7]) / 65536.0);
		}

		/// <summary>
		/// Metoda zwraca maksymalny błąd w milisekundach pomiędzy serwerem 
		/// pierwotnym a wysyłem odpowiedź
		/// </summary>
		/// <returns></returns>
		public double RootDispersion()
		{
			return 1000 * (((ntpMessage[8] << 24) | (ntpMessage[9] << 16) |
				(ntpMessage[10] << 8) | ntpMessage[11]) / 65536.0);
		}

		/// <summary>
		/// Metoda zwraca identyfikujący tekst typu pierwotnego
		/// </summary>
		/// <returns></returns>
		public string ReferenceIdentifier()
		{
			string result = string.Empty;
			switch(Stratum())
			{
				case stratum.Unspecified:
				case stratum.PrimaryReference:
					result = Encoding.ASCII.GetString(ntpMessage,
						(int)DataOffset.ReferenceIdentifier,4);
					break;
				case stratum.SecondaryReference:
					switch(VersionNumber())
					{
						case 3:
							try
							{
								IPAddress address =new IPAddress(
									Encoding.ASCII.GetBytes(
									Encoding.ASCII.GetString(ntpMessage,
									(int)DataOffset.ReferenceIdentifier,4)));
								IPHostEntry host = Dns.GetHostEntry(address);
								result = string.Format("{0} ({1})",
									host.HostName,host.AddressList[0]);
							}
							catch{}
							break;
						case 4:
							DateTime time = DateTimeFromMilliSeconds(
								MilliSeconds((int)DataOffset.ReferenceIdentifier));
							TimeZoneConverter zone = new TimeZoneConverter();
							result = zone.ToLocalTime(time).ToLongDateString();
							break;
					}
					break;
			}
			return result;
		}

		/// <summary>
		/// Metoda konwertuje bajty określone wskazanym offestem na 
		/// format milisekund
		/// </summary>
		/// <param name="offset">
		/// Indeks odpowiedzi NTP określający czasy w bajtach
		/// </param>
		public ulong MilliSeconds(int offset)
		{
			// Operacje bitowe z tablicy bajtów należy wykonywać na zmiennych 
			// 64 bitowych w celu uniknięcia utraty danych
			ulong intPart = (((ulong)ntpMessage[offset]) << 24) | 
				(((ulong)ntpMessage[offset + 1]) << 16) | 
				(((ulong)ntpMessage[offset + 2]) << 8)  | 
				((ulong)ntpMessage[offset + 3]);

			ulong fractPart = (((ulong)ntpMessage[offset + 4]) << 24) | 
				(((ulong)ntpMessage[offset + 5]) << 16) | 
				(((ulong)ntpMessage[offset + 6]) << 8)  | 
				((ulong)ntpMessage[offset + 7]);
			
			// Wymagana dokładność w precyzji milisekund
			return (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
		}

		/// <summary>
		/// Metoda określa aktualny czas GMT na podstawie odpowiedzi SNTP
		/// </summary>
		/// <param name="milliSeconds">
		/// Liczba milisekund do zdefiniowania
		/// </param>
		public DateTime DateTimeFromMilliSeconds(ulong milliSeconds)
		{
			return new DateTime(1900,1,1) + 
				TimeSpan.FromMilliseconds (milliSeconds);
		}

		/// <summary>
		/// Metoda określa, czy odebrana odpowiedź pochodzi z serwera NTP
		/// </summary>
		/// <returns>
		/// Prawda, jeśli odpowiedź ma pełną długość i została wysłana 
		/// w trybie serwera
		/// </returns>
		public bool ResponseStatus()
		{
			return ((ntpMessage.Length >= ntpMessageLength) && 
				(Mode() == mode.Server)) ? true : false;
		}

		/// <summary>
		/// Metoda określa czas lokalny komputera na podstawie powiedzi SNTP
		/// </summary>
		public DateTime ReferenceTimestamp()
		{
			TimeZoneConverter zone = new TimeZoneConverter();
			DateTime time = DateTimeFromMilliSeconds(MilliSeconds(
				(int)DataOffset.ReferenceTimestamp));
			return zone.ToLocalTime(time);
		}

		/// <summary>
		/// Metoda zwraca czas wysłania żądania lokalnego do serwera 
		/// </summary>
		public DateTime OriginateTimestamp()
		{
			return DateTimeFromMilliSeconds(MilliSeconds(
				(int)DataOffset.OriginateTimestamp));
		}

		/// <summary>
		/// Metoda zwraca czas odebrania żądania przez serwer
		/// </summary>
		public DateTime ReceiveTimestamp()
		{
			TimeZoneConverter zone = new TimeZoneConverter();
			DateTime time = DateTimeFromMilliSeconds(MilliSeconds(
				(int)DataOffset.ReceiveTimestamp));
			return zone.ToLocalTime(time);
		}

		/// <summary>
		/// Metoda zwraca czas wysłania odpowiedzi z serwera 
		/// na żądanie
		/// </summary>
		public DateTime TransmitTimestamp()
		{
			TimeZoneConverter zone = new TimeZoneConverter();
			DateTime time = DateTimeFromMilliSeconds(MilliSeconds(
				(int)DataOffset.TransmitTimestamp));
			return zone.ToLocalTime(time);
		}

		/// <summary>
		/// Metoda zwraca czas opóźnienia w obie strony w milisekundach
		/// </summary>
		public int RoundTripDelay()
		{
			return (int)
				((DestinationTimestamp - OriginateTimestamp()) - 
				(TransmitTimestamp() - ReceiveTimestamp())).TotalMilliseconds;
		}

		/// <summary>
		/// Metoda zwraca przesunięcie zegara lokalnego względem serwera
		/// </summary>
		/// <returns>
		/// Czas w milisekundach
		/// </returns>
		public int LocalClockOffset()
		{
			return (int)(((
				(ReceiveTimestamp() - OriginateTimestamp()) + 
				(TransmitTimestamp() - DestinationTimestamp)).TotalMilliseconds) / 2);
		}
		#endregion

		#region Metody chronione

		// Metoda generuje zapytanie w formacie NTP
		// UWAGA:
		// Należy zwrócić uwagę na sposób określenia parametrów protokołu
		// - SNTPv3 - wersja 3
		// - SNTPv4 - wersja 4
		// Ominięcie kodowania w formacie bajtowym skutkuje brakiem możliwości 
		// uzyskania odpowiedzi
		private void Initialize()
		{
			if (versionNumber == 3)
			{
				ntpMessage[0] = 0x1B; 
				// Wskaźnik LI = 0, wersja protokołu 3, tryb klienta
			}
			else
			{
				ntpMessage[0] = 0x23;
				// Wskaźnik LI = 0, wersja protokołu 4, tryb klienta
			}

			// Pobranie czasu uniwersalnego UTC-RFC-2030
			ulong milliSeconds;
			milliSeconds = (ulong)(DateTime.Now - new DateTime(1900,1,1,0,0,0)).TotalMilliseconds;

			// Przypisanie wartości pól wg nagłówka SNTPv4 RFC-2030
			ulong IntegerPart = milliSeconds / 1000;
			ulong FractionalPart = (milliSeconds % 1000) * 0x100000000L / 1000;
			for(int i = 0; i < 4; ++i)
				ntpMessage[(int)DataOffset.TransmitTimestamp + i] = (byte)(IntegerPart >> ((3-i) * 8));
			for(int i = 0; i < 4; ++i)
				ntpMessage[(int)DataOffset.TransmitTimestamp + 4 + i] = (byte)(FractionalPart >> ((3-i) * 8));
		}

		// Metoda konwertująca wartość w postaci milisekund na obiekt DateTime
		private DateTime DateTimeFromMillisecunds(ulong milliseconds)
		{
			TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
			DateTime origine = new DateTime(1900,1,1,0,0,0);
			return origine + time;
		}
		
		// Metoda ustawia czas systemowy 
		private bool SetLocalTime(DateTime time)
		{
			// Status poprawności ustawienia czasu
			bool success = true;
	
			try
			{
				SYSTEMTIME systemTime = new SYSTEMTIME();

				// Zapis struktury SYSTEMTIME na podstawie czasu otrzymanego z SNTP
				systemTime.year =  (short)time.Year;
				systemTime.month = (short)time.Month;
				systemTime.dayOfWeek = (short)time.DayOfWeek;
				systemTime.day = (short)time.Day;
				systemTime.hour = (short)time.Hour;
				systemTime.minute = (short)time.Minute;
				systemTime.second = (short)time.Second;
				systemTime.milliseconds = (short)time.Millisecond;

				// Ustawienie czasu systemowego lub przechwycenie błędu
				// uprawnienia procesu tworzącego czas lokalny
				success = NTP.SetLocalTime(ref systemTime);
			}
			catch
			{
				success = false;
			}

			return success;
		}
	
		#endregion
		
		#region Metody publiczne
	
		/// <summary>
		/// Metoda synchronizuje czas z serwerem SNTP
		/// </summary>
		public bool Synchronize()
		{
			// Status synchronizacji
			bool success = true;

			try
			{
				// Rozwiązanie nazwy serwera - w postaci IP v4
				IPHostEntry hostIP = Dns.GetHostEntry(serverAddress);
                    
				Initialize();

				// Gwarancja sesji do obsługiwanego serwera przy użyciu UDP
				Socket socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Dgram,
                    ProtocolType.Udp);

                socket.Connect(Array.Find(hostIP.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork), udpPortNumber);

				// Próba wysłania i oczekiwania na ewentualną 
				// odpowiedź w 5 sekundach
				socket.SendTimeout = 5000;
				socket.Send(ntpMessage);

				// Odebranie odpowiedzi po przekroczeniu 5 sekund
				// spowoduje wywołanie wyjątku 
				// ewentualnie należy zwrócić uwagę na rozmiar bufora 
				// ntpMessage
				ntpMessage = new byte[1024];
				socket.ReceiveTimeout = 5000;
				socket.Receive(ntpMessage,SocketFlags.None);

				if(!ResponseStatus())
					throw new Exception("Invalid response from " + serverAddress);

				// Zwrócenie aktualnego znacznika czasowego 
				// sesji w celu określenia interwału obsługi
				destinationTimestamp = DateTime.Now; 

				if(synchronizeLocalClock)
					success = SetLocalTime(DateTime.Now.AddMilliseconds(LocalClockOffset()));
			}
			catch
			{
				success =false;
			}
			status = success;

			// Zwraca status powodzenia synchronizcji
			return success;
		}
		#endregion
	}
}
