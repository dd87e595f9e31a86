/*
 * Declares serial-port enumerations with fixed integer values; every SerialError and
 * SerialPinChange value is a distinct single bit, so they combine with bitwise OR.
 */
namespace OSX.IO.Ports
{
	public enum Handshake {None = 0, XOnXOff = 1, RequestToSend = 2, RequestToSendXOnXOff = 3}
	public enum Parity {None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4}
	public enum StopBits {None = 0, One = 1, Two = 2, OnePointFive = 3}
	public enum SerialData {Chars = 1, Eof = 2}
	public enum SerialError {RXOver = 1, Overrun = 2, RXParity = 4, Frame = 8, TXFull = 256}
	public enum SerialPinChange {CtsChanged = 8, DsrChanged = 16, CDChanged = 32, Break = 64, Ring = 256}
}
