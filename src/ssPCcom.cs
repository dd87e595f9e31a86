/*
 * Talks to a sensor device over a serial port and decodes its data. ssPCcom opens the port, writes
 * the 20-byte configuration built by ssSetting.generateCommand and 5-byte start, stop and restart
 * commands, then read scans incoming bytes for 39-byte frames, checks each frame's checksum and
 * turns it into a Packet. Bytes at the end of a read that do not yet form a whole frame are kept
 * in buf and put in front of the next read. Packet applies calibration from static arrays shared
 * by all instances, and circulArray keeps the newest items in a fixed-size ring.
 */
using System;
using System.IO.Ports;

namespace SensorStick_Gui
{
	public class ssPCcom 
	{
		private const int commandLength=20;
		private const int PACKET_SIZE=39;
		private SerialPort myUSB; 
		private ssSetting myss;
		/// <summary>
		/// buf holds the trailing bytes of an unfinished frame between reads, and nleft counts
		/// them; after a normal scan nleft stays below PACKET_SIZE.
		/// </summary>
		private byte[] buf;
		private int bufsize;
		private int nleft;
		public int status;
		
		/// <summary>
		/// These share the 0xbb lead byte and the 0x10 at index 3 that generateCommand also writes;
		/// only the second byte differs.
		/// </summary>
		private byte[] startCommand={0xbb,0x02,0x00,0x10,0x00};
		private byte[] stopCommand={0xbb,0x03,0x00,0x10,0x00};
		private byte[] restartCommand={0xbb,0x06,0x00,0x10,0x00};
		
		/// <summary>
		/// bufs is a capacity in frames, so buf gets bufs*39 bytes; the port settings take effect
		/// when connect opens it.
		/// </summary>
		public ssPCcom(string name,ssSetting ss,int bufs)
		{
			myUSB=new SerialPort();
			bufsize=bufs*PACKET_SIZE;
			buf=new Byte[bufsize];
			myUSB.PortName=name;
			myUSB.BaudRate=128000;
			myUSB.DataBits=8;
			myUSB.Parity=Parity.None;
			myUSB.StopBits = StopBits.One;
			myUSB.ReadTimeout=500;
			myUSB.WriteTimeout = 500;
			myUSB.ReadBufferSize=32768;
			myss=ss;
		}
		/// <summary>
		/// Any exception from Open is swallowed and reported as false.
		/// </summary>
		public bool connect()
		{
			try
			{
				myUSB.Open();
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// The SerialPort is disposed here, so connecting again needs a new ssPCcom.
		/// </summary>
		public void disconnect()
		{
			myUSB.Close();
			myUSB.Dispose();
		}
		
		/// <summary>
		/// The ssSetting fields must be filled in before this call, and the port must be open.
		/// </summary>
		public void config()
		{
			myUSB.Write(myss.generateCommand(),0,commandLength);
		}
		public void start()
		{
			myUSB.Write(startCommand,0,5);
		}
		public void restart()
		{
			myUSB.Write(restartCommand,0,5);
		}
		public void stop()
		{
			myUSB.Write(stopCommand,0,5);
		}
		/// <summary>
		/// Resetting nleft stops stale partial-frame bytes from being joined to the next read; read
		/// errors while draining are ignored.
		/// </summary>
		public void clearbuf()
		{
			Byte[] dumpbuf=new Byte[myUSB.BytesToRead];
			try
			{
				myUSB.Read(dumpbuf,0,myUSB.BytesToRead);
			}
			catch{}
			nleft=0;
			myUSB.DiscardInBuffer();
			myUSB.DiscardOutBuffer();
		}

		/// <summary>
		/// num is a frame count and becomes a byte count. The returned array has a slot for every
		/// frame that could fit, but only the first nPacket entries are filled; the rest stay null.
		/// </summary>
		public Packet[] read(int num,ref int nPacket)
		{
			num*=PACKET_SIZE;
			Byte[] packet_buf=new Byte[PACKET_SIZE];
			int goodbuf=0;
			nPacket=0;
			Byte[] dummybuf=new Byte[nleft+num];
			Array.Copy(buf,dummybuf,nleft);
			try
			{
				// Read may return fewer bytes than asked, so num becomes the count of valid bytes
				// in dummybuf. E.g. nleft=10, 78 asked, 60 got: num=70, room for 70/39=1 Packet.
				num=nleft+myUSB.Read(dummybuf,nleft,num);
			}
			catch(Exception)
			{
				goodbuf=0;
				num=nleft;
			}
			Packet[] dummyPacket=null;
			try{
				dummyPacket=new Packet[num/PACKET_SIZE];
				while(goodbuf<=(num-PACKET_SIZE))
				{
					// A frame starts with 0xbb, 0x10, 0x22, and byte 4 holds its checksum.
					if(dummybuf[goodbuf]==0xbb&&dummybuf[goodbuf+2]==0x22&&dummybuf[goodbuf+1]==0x10)
					{
						Array.Copy(dummybuf,goodbuf,packet_buf,0,PACKET_SIZE);
						// A matching header with a bad checksum is still skipped as a whole frame,
						// not rescanned byte by byte.
						if(simple_checksum(packet_buf)==packet_buf[4])
						{
							dummyPacket[nPacket++]=new Packet(packet_buf);
						}
						goodbuf+=PACKET_SIZE;
					}
					else
					{
						// Moves to the next 0xbb, stopping once fewer than a full frame's bytes
						// remain after goodbuf.
						do
						{
							goodbuf++;
						}while((dummybuf[goodbuf]!=0xbb)&&(goodbuf<=(num-PACKET_SIZE)));
					}
				}
			}
			catch(Exception e)
			{
				// An error ends the scan; the bytes from goodbuf on are still carried over below.
				Console.Out.WriteLine("in ssPCcom read: "+e.Message);
			}
			//keep the bytes of a packet not yet complete for the next read
			nleft=num-goodbuf;
			Array.Copy(dummybuf,goodbuf,buf,0,nleft);
			return dummyPacket;
		}
		/// <summary>
		/// Sums bytes 5 to the end, wrapping modulo 256 in the default unchecked context; read
		/// compares the result with packet[4].
		/// </summary>
		private Byte simple_checksum(Byte[] packet)
		{
			Byte sum=0;
			for(int i=5;i<packet.Length;i++)
			{
				try
				{
					sum+=packet[i];
				}
				catch{}
			}
			return sum;
		}
	}
	
	/// <summary>
	/// Decodes one frame in host byte order, starting at the offset Header reports: an 8-byte time
	/// stamp, then 2-byte fields. With a 5-byte header the fields end exactly at byte 39.
	/// </summary>
	public class Packet
	{
		private UInt64 timeStamp;
		private double accX,accY,accZ;
		private bool zeroG;
		private UInt16 photoOne,photoTwo,photoThree,photoFour;
		private UInt16 temperature;
		private UInt16 humidity;
		private UInt16 pressure;
		private double compassX,compassY,compassZ;
		private int length;
		
		/// <summary>
		/// Calibration offsets and scales shared by every Packet; the scales are zero until set,
		/// and dividing a double by zero gives infinity or NaN.
		/// </summary>
		public static double[] accel0={0,0,0};
		public static double[] accelScale=new double[3];
		public static double[] compass0={0.0,0.0,0.0};
		public static double[] compassScale=new double[3];
		
		public Packet(Byte[] bytes)
		{
			int p=0;
			Header h=new Header(bytes);
			p=h.Length;
			timeStamp=System.BitConverter.ToUInt64(bytes,p);
			p+=8;
			accX=System.BitConverter.ToInt16(bytes,p);
			p+=2;
			accY=System.BitConverter.ToInt16(bytes,p);
			p+=2;
			UInt16 zero=System.BitConverter.ToUInt16(bytes,p);
			// Bit 14 of the third acceleration word is a flag and the low 14 bits are Z, so raw
			// accZ is never negative. E.g. 0x4123 gives zeroG true and accZ 291.
			zeroG=((zero&0x4000)==0x4000);
			accZ=(zero&0x3fff);
			// All three axes are calibrated, but only when raw X is above zero; otherwise raw
			// counts are kept.
			if(accX>0)
				calibrateAccel();
			p+=2;
			photoOne=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			photoTwo=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			photoThree=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			photoFour=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			temperature=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			humidity=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			pressure=System.BitConverter.ToUInt16(bytes,p);
			p+=2;
			compassX=System.BitConverter.ToInt16(bytes,p);
			p+=2;
			compassY=System.BitConverter.ToInt16(bytes,p);
			p+=2;
			compassZ=System.BitConverter.ToInt16(bytes,p);
			// The compass is calibrated only when raw X is nonzero.
			if(compassX!=0)
				calibrateCompass();
			length=39;
		}
		public int Length
		{
			get
			{
				return length;
			}
		}
		public double MotionX
		{
			get
			{
				return accX;
			}
		}
		public double MotionY
		{
			get
			{
				return accY;
			}
		}
		public double MotionZ
		{
			get
			{
				return accZ;
			}
		}
		public bool ZeroG
		{
			get
			{
				return zeroG;
			}
		}
		public double CompassX
		{
			get
			{
				return compassX;
			}
		}
		public double CompassY
		{
			get
			{
				return compassY;
			}
		}
		public double CompassZ
		{
			get
			{
				return compassZ;
			}
		}
		public UInt16 Temperature
		{
			get
			{
				return temperature;
			}
		}
		public UInt16 Humidity
		{
			get
			{
				return humidity;
			}
		}
		public UInt16 Pressure
		{
			get
			{
				return pressure;
			}
		}
		public UInt16 PhotoOne
		{
			get
			{
				return photoOne;
			}
		}
		public UInt16 PhotoTwo
		{
			get
			{
				return photoTwo;
			}
		}
		public UInt16 PhotoThree
		{
			get
			{
				return photoThree;
			}
		}
		public UInt16 PhotoFour
		{
			get
			{
				return photoFour;
			}
		}
		public UInt64 TimeStamp
		{
			get
			{
				return timeStamp;
			}
		}
		/// <summary>
		/// One line of 15 fixed-width columns ending in a newline; zeroG is written as 1 or 0 and
		/// the time stamp is zero-padded to at least 10 digits.
		/// </summary>
		public string AsString()
		{
			string t="{0:D10} {1,10:0.0} {2,10:0.0} {3,10:0.0} {4,6} {5,6} {6,6} {7,6} {8,6} {9,6} {10,6} {11,6} {12,10:0.0} {13,10:0.0} {14,10:0.0}\n";
			object[] fmt={timeStamp,accX,accY,accZ,zeroG?1:0,photoOne,photoTwo,photoThree,
							 photoFour,temperature,humidity,pressure,compassX,compassY,compassZ};
			return string.Format(t,fmt);
		}
		private void calibrateAccel()
		{
			accZ=(accZ-accel0[2])/accelScale[2];
			accY=(accY-accel0[1])/accelScale[1];
			accX=(accX-accel0[0])/accelScale[0];
		}
		private void calibrateCompass()
		{
			compassX=(compassX-compass0[0])/compassScale[0];
			compassY=(compassY-compass0[1])/compassScale[1];
			compassZ=(compassZ-compass0[2])/compassScale[2];	
		}

	}
	
	public enum StickMode
	{
		LoadAndGo=0,
		StopWatch=1,
		Duration=2,
		Sample=3
	}
	
	public class ssSetting 
	{
		const UInt16 commandLength=20;
		public StickMode mode=StickMode.LoadAndGo;
		
		public UInt16 accRate;
		public bool accEnabled;
		public bool accSixG=false;
		
		public UInt16 photoRate;
		public bool photo1Enabled;
		public bool photo2Enabled;
		public bool photo3Enabled;
		public bool photo4Enabled;
		public bool photoLedEnabled=false;
		
		public UInt16 pressureRate;
		public bool pressureEnabled=false;
		
		public Byte compassRate;
		public bool compassEnabled=false;
		
		public Byte temperatureRate;
		public bool temperatureEnabled=false;
		
		public Byte humidityRate;
		public bool humidityEnabled=false;
		
		public System.UInt32 duration;

		
		/// <summary>
		/// Layout: bytes 0-3 header, 4 checksum, 5-6 mode word, 7-10 duration, 11-16 accelerometer,
		/// photo and pressure rates, 17-19 single-byte rates; multi-byte fields are in host byte
		/// order.
		/// </summary>
		public Byte[] generateCommand()
		{
			UInt16 modeword=0;
			Byte[] fullCommand=new Byte[commandLength];
			fullCommand[0]=0xbb;
			fullCommand[1]=0x00;
			fullCommand[2]=0x0f;
			fullCommand[3]=0x10;
			
			// Mode fills bits 0-1, which holds StickMode values 0 to 3. E.g. Duration with only
			// accEnabled gives 0x0102, written as 02 01 on a little-endian host.
			modeword|=(Byte)mode;
			modeword|=(UInt16)((accSixG?1:0)<<2);
			modeword|=(UInt16)((photoLedEnabled?1:0)<<3);
			modeword|=(UInt16)((photo1Enabled?1:0)<<4);
			modeword|=(UInt16)((photo2Enabled?1:0)<<5);
			modeword|=(UInt16)((photo3Enabled?1:0)<<6);
			modeword|=(UInt16)((photo4Enabled?1:0)<<7);
			modeword|=(UInt16)((accEnabled?1:0)<<8);
			modeword|=(UInt16)((temperatureEnabled?1:0)<<9);
			modeword|=(UInt16)((humidityEnabled?1:0)<<10);
			modeword|=(UInt16)((pressureEnabled?1:0)<<11);
			modeword|=(UInt16)((compassEnabled?1:0)<<12);
			Array.Copy(System.BitConverter.GetBytes(modeword),0,fullCommand,5,2);
			Array.Copy(System.BitConverter.GetBytes(duration),0,fullCommand,7,4);
			Array.Copy(System.BitConverter.GetBytes(accRate),0,fullCommand,11,2);
			Array.Copy(System.BitConverter.GetBytes(photoRate),0,fullCommand,13,2);
			Array.Copy(System.BitConverter.GetBytes(pressureRate),0,fullCommand,15,2);
			fullCommand[17]=temperatureRate;
			fullCommand[18]=humidityRate;
			fullCommand[19]=compassRate;
			// The checksum covers the 15 bytes 5..19 and is the low byte of their sum on a
			// little-endian host.
			Byte[] dumpcommand=new Byte[15];
			Array.Copy(fullCommand,5,dumpcommand,0,15);
			fullCommand[4]=simple_checksum(dumpcommand);
			
			return fullCommand;
		}
		private byte simple_checksum(byte[] body)
		{
			int temp=0x0;
			if(body.Length>0)
			{
				foreach(byte bytum in body)
				{
					try
					{
						temp+=bytum;
					}
					catch{}
				}
			}
			return System.BitConverter.GetBytes(temp)[0];
		}

		
	}
	/// <summary>
	/// Fixed-size ring holding the newest items; tail is the next write slot and, once the ring is
	/// full, also the oldest item. Before n items are added, get returns default(T) for slots never
	/// written.
	/// </summary>
	public class circulArray<T>
	{
		private T[] buffer;
		private int tail;
		private int head;
		
		public circulArray(int n)
		{
			buffer=new T[n];
			tail=0;
			head=0;
		}
		public void addone(T toAdd)
		{
			buffer[tail]=toAdd;
			tail=(tail+1)%buffer.Length;
		}
		/// <summary>
		/// E.g. n=5, tail=3, nadd=4: slots 3 and 4 take toAdd[0..1], tail becomes 2, and slots 0
		/// and 1 take toAdd[2..3].
		/// </summary>
		public void add(T[] toAdd,int nadd)
		{
			if(nadd>=buffer.Length)
			{
				//the samples added are more (or equal) to the length of the buffer. Copy last n samples 
				//(n=the length of the buffer) from the new sample into the buffer
				Array.Copy(toAdd,nadd-buffer.Length,buffer,0,buffer.Length);
				tail=0;
			}
			else if(nadd>buffer.Length-tail)
			{
				//if the new samples don't fit from the tail to the end of the array,
				//fill in from the tail to the end of the array, then wrap around to the beginning of the array
				//and fill an additional nadd+tail-buffer.Length values from the new sample into the buffer
				Array.Copy(toAdd,0,buffer,tail,buffer.Length-tail);
				tail=nadd-buffer.Length+tail;
				Array.Copy(toAdd,nadd-tail,buffer,0,tail);
			}
			else
			{
				Array.Copy(toAdd,0,buffer,tail,nadd);
				tail+=nadd;
				if(tail==buffer.Length)
					tail=0;
			}
		}
		/// <summary>
		/// Returns the newest nget items, oldest first, capped at the buffer length. E.g. n=5,
		/// tail=2, nget=3: slot 4, then slots 0 and 1.
		/// </summary>
		public T[] get(int nget)
		{
			T[] temp;
			if(nget>buffer.Length)
			{
				temp=new T[buffer.Length];
				nget=buffer.Length;
			}
			else
			{
				temp=new T[nget];
			}
			if(nget<tail)
			{
				Array.Copy(buffer,tail-nget,temp,0,nget);
			}
			else
			{
				Array.Copy(buffer,buffer.Length-nget+tail,temp,0,nget-tail);
				Array.Copy(buffer,0,temp,nget-tail,tail);
			}
			return temp;
		}
			
		
	}
}
