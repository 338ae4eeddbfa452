/*
 * Talks to a camera server over a raw TCP connection. XProtectCamera describes one camera, and its
 * StartSession opens an XProtectCamSession, which connects, sends a connect method call and then
 * starts a background reader thread. Commands go out as XML methodcall messages, each with a
 * rising request id. Replies arrive as text header blocks: either an ImageResponse followed by a
 * binary body, or an XML document. The reader thread passes image frames to a single callback and
 * turns status packages into SessionStatus text. MilestoneCameraService and the two wrapper
 * classes adapt this to CameraHost, NetworkCamera and CameraFeed, and MilestoneFeedWrapper
 * throttles history requests by queuing the newest one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Xml;

public class XProtectCamSession {
	private TcpClient Client;
	public XProtectCamera Cam;
	XProtectServer Srv;
	Thread StreamThread;
	/// <summary>
	/// One stream carries both command writes from the caller's thread and reads on the reader
	/// thread. It is set only once Connect has opened the connection.
	/// </summary>
	Stream Communications;
	/// <summary>
	/// Header bytes are stored here from index 0 up to the end-of-header sequence. The buffer is
	/// allocated on first use and reused by every header reader in this class.
	/// </summary>
	Byte[] ResponseBuffer;
	/// <summary>
	/// Holds "Connecting" until the reader thread parses its first livepackage. After that it holds
	/// the text of the status items whose value is "1".
	/// </summary>
	public string SessionStatus = "Connecting";

	/// <summary>
	/// Holds one frame consumer at a time, and SetCallback replaces it. It is invoked on the reader
	/// thread.
	/// </summary>
	NewImageCallbackFunction Callback;
	/// <summary>
	/// Set true by the reader thread and false by Close. The reader's inner loop never checks it.
	/// </summary>
	bool Streaming;

	/// <summary>
	/// Makes StopLive send stop at most once for each StartLive.
	/// </summary>
	bool PlayingLive;

	/// <summary>
	/// Prev, Current and Next are copied from the image header lines. MilestoneFeedWrapper reads
	/// Prev and Next as milliseconds since the Unix epoch.
	/// </summary>
	public class FrameData {
		public Int64 Prev;
		public Int64 Next;
		public Int64 Current;
		public Byte[] ImageData;
	}
	public delegate void NewImageCallbackFunction (FrameData fd);

	/// <summary>
	/// Written into each command and then incremented, so messages from one session carry ids 1, 2,
	/// 3 and so on.
	/// </summary>
	int ReqID = 1;

	public XProtectCamSession(XProtectCamera C) {
		Cam = C;
		Srv = C.Parent;
	}

	/// <summary>
	/// Closes this instance.
	/// </summary>
	public void Close() {
		// StreamThread is set only in Login, so Close does nothing for a session whose login never
		// ran. StopLive runs first because it writes stop to the stream that is closed next.
		if (StreamThread != null) {
			StopLive ();
			Communications.Close ();
			Streaming = false;
		}
	}


	/// <summary>
	/// Sets the camera's new image callback.
	/// </summary>
	public void SetCallback(NewImageCallbackFunction FD) {
		Callback = FD;
	}

	/// <summary>
	/// Only writes the live request and always returns true. Replies and frames come back through
	/// CommThread. Communications must already be open, so Connect must have succeeded first.
	/// </summary>
	public bool StartLive() {
		StringBuilder Command = new System.Text.StringBuilder ();
		Command.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		Command.Append("<methodcall>");
		Command.Append("<requestid>" + ReqID.ToString() + "</requestid>");
		ReqID++;
		Command.Append("<methodname>live</methodname>");
		Command.Append("<sendinitialimage>yes</sendinitialimage>");
		Command.Append("</methodcall>");
		// The blank-line ending marks the end of the message, just as it marks the end of the
		// headers the readers scan for.
		Command.Append ("\r\n\r\n");

		Byte[] Output = System.Text.Encoding.ASCII.GetBytes(Command.ToString());
		Communications.Write(Output, 0, Output.Length);

		Debug.Log ("Connected to Milestone Camera " + Cam.Name + " on " + Cam.Host + ":" + Cam.Port);
		PlayingLive = true;
		return true;
	}

	/// <summary>
	/// The server's stop reply reaches CommThread as a methodresponse, where a pending goto may be
	/// sent again.
	/// </summary>
	public void StopLive() {
		if (PlayingLive) {
			Debug.Log ("Stopping Live Stream");
			CallMethod ("stop");
			PlayingLive = false;
		}
	}

	/// <summary>
	/// Handles feed communications.
	/// </summary>
	void CommThread() {
		// Handle ongoing stream
		Streaming = true;

		// Reads one byte at a time into ResponseBuffer. SeekPos advances only while the bytes
		// match Seeker in order, so a header ends when all four Seeker bytes arrive in a row, and
		// any other byte resets SeekPos to 0.
		Byte[] Seeker = new byte[]{ 13, 10, 13, 10 };

		while (Streaming) {
			// We'll be copying NetworkStream data to this buffer until we find our HTTP Content-length header.
			if (ResponseBuffer == null) ResponseBuffer = new Byte[1048576];
			Int32 MessageLength = 0;
			Int32 SeekPos = 0;
			Int32 CurPos = 0;

			// This loop exits only by returning. The thread therefore runs until a read fails or
			// the stream ends, for example after Close closes the stream.
			while (true) {
				try {
					// A read that returns 0 means the connection ended. It becomes
					// EndOfStreamException, an IOException, which ends the thread through the
					// first catch.
					if (Communications.Read (ResponseBuffer, CurPos, 1) != 0) {
						if (ResponseBuffer [CurPos] == Seeker [SeekPos]) {
							SeekPos++;
							if (SeekPos == 4) {
								// Found our header break
								Byte[] ReadData = new byte[CurPos - 3];
								System.Buffer.BlockCopy (ResponseBuffer, 0, ReadData, 0, CurPos - 3);
								string DataIn = System.Text.Encoding.ASCII.GetString (ReadData, 0, CurPos-3);
								// Each line is trimmed of surrounding whitespace so the exact key
								// comparisons below can match.
								string[] ResponseLines = DataIn.Split ('\n');
								for (int i = 0; i < ResponseLines.Length; i++) {
									ResponseLines [i] = ResponseLines [i].Trim ();
								}
								// Resetting both positions stores the next message from index 0.
								// The continue at the end of this block skips the CurPos++ that
								// would otherwise start it at index 1.
								SeekPos = 0;
								CurPos = 0;
								// The first header line decides the message kind. "ImageResponse"
								// has a binary body, and anything else is parsed as XML.
								if (ResponseLines[0] == "ImageResponse")
								{
									// Any image arrival clears PendingGoTo, so a later stop
									// confirmation does not send again a goto that has already
									// been answered.
									PendingGoTo = DateTime.MinValue;
									Int64 TimePos = 0;
									Int64 TimePosN = 0;
									Int64 TimePosP = 0;
									foreach (string L in ResponseLines) {
										// Each line is split at ':' into a key and a value, and
										// only these four keys are used. A value that is not a
										// number makes Parse throw, which ends the thread through
										// the general catch.
										string[] KVP = L.Split (':');
										if (KVP [0].Trim () == "Content-length")
											MessageLength = int.Parse (KVP [1].Trim ());
										if (KVP [0].Trim () == "Prev")
											TimePosP = Int64.Parse (KVP [1].Trim ());
										if (KVP [0].Trim () == "Current")
											TimePos = Int64.Parse (KVP [1].Trim ());
										if (KVP [0].Trim () == "Next")
											TimePosN = Int64.Parse (KVP [1].Trim ());
									}

									// A missing or zero Content-length reads no body and calls no
									// callback.
									if (MessageLength > 0) {
										// Next, read in the actual image data
										Byte[] ImageBuffer = new byte[MessageLength];

										// Asks for up to 1024 bytes per Read and advances by the
										// count actually returned. A 2500-byte image takes at
										// least three reads: 1024, 1024 and 452.
										Int32 RemainingBytes = MessageLength;
										Int32 CopyPos = 0;
										Int32 ReadSize = 1024;
										while (RemainingBytes > 0) {
											Int32 Read = ReadSize;
											if (RemainingBytes < ReadSize)
												Read = RemainingBytes;
											Read = Communications.Read (ImageBuffer, CopyPos, Read);
											// A zero-byte read in the middle of a body means the
											// connection closed, and the thread ends through the
											// IOException catch.
											if (Read == 0)
												throw new EndOfStreamException ();
											CopyPos += Read;
											RemainingBytes -= Read;
										}

										// Process the new image wait
										FrameData FD = new FrameData ();
										FD.ImageData = ImageBuffer;
										FD.Next = TimePosN;
										FD.Prev = TimePosP;
										FD.Current = TimePos;

										// Exceptions from the consumer, including a null Callback,
										// are logged here, so the reader thread keeps running.
										try {
											Callback.Invoke (FD);
										} catch (Exception E) {
											Debug.LogWarning ("Exception with new video frame: " + E.Message + " / " + E.StackTrace);
										}
									}
								} else {
									// A null XmlResolver stops the parser from fetching external
									// entities or DTDs.
									XmlDocument ResponseMessage = new XmlDocument ();
									ResponseMessage.XmlResolver = null;
									try {
										ResponseMessage.LoadXml (DataIn);
									} catch {
										// Text that is not valid XML is skipped. The positions
										// were already reset, so the next message still starts at
										// index 0.
										continue;
									}

									if (ResponseMessage.DocumentElement.Name == "livepackage") {
										Int32 StatusID = -1;
										StringBuilder ConnStatus = new StringBuilder ();
										XmlNodeList Nodes = ResponseMessage.GetElementsByTagName ("statusitem");
										foreach (XmlNode Nodo in Nodes) {
											StatusID++;
											// Only items with value "1" add text. An item without
											// a value attribute throws here, which ends the thread
											// through the general catch.
											if (Nodo.Attributes["value"].Value == "1") {
												if (ConnStatus.Length != 0)
													ConnStatus.Append (" / ");
												// The description attribute is used when present.
												// When it is missing, the null attribute throws and
												// the fallback below adds fixed text by id. Ids not
												// listed add only the separator.
												try{
													ConnStatus.Append(Nodo.Attributes["description"].Value);
												} catch {
													switch (Nodo.Attributes ["id"].Value) {
													case "1":
														ConnStatus.Append ("Camera Feed Started");
														break;
													case "2":
														ConnStatus.Append ("Motion Detected");
														break;
													case "3":
														ConnStatus.Append ("Recording");
														break;
													case "5":
														ConnStatus.Append ("Connection Lost");
														break;
													case "6":
														ConnStatus.Append ("Database Failure");
														break;
													case "7":
														ConnStatus.Append ("Disk Space Warning");
														break;
													case "100":
														ConnStatus.Append ("Feed Stopped");
														break;
													}
												}
											}
										}
										// Replaced as a whole on each package. GetStatus reads it
										// from another thread.
										SessionStatus = ConnStatus.ToString ();
									}
									// Of all method responses, only a stop confirmation is acted
									// on.
									if (ResponseMessage.DocumentElement.Name == "methodresponse") {
										// Take Note of a "Goto" response when already playing back
										XmlDocument MR = new XmlDocument ();
										MR.XmlResolver = null;
										try {
											MR.LoadXml (DataIn);
										} catch {
											continue;
										}
										XmlNodeList Items = MR.GetElementsByTagName ("methodname");
										if (Items.Count > 0) {
											if (Items [0].InnerText == "stop") {
												Debug.Log ("Stop Confirmation");
												// PendingGoTo is set by GetFrameNear and cleared by
												// each ImageResponse. If a stop confirmation arrives
												// while a goto is still unanswered, the goto is sent
												// again and the pending time is cleared.
												if (PendingGoTo != DateTime.MinValue) {
													Debug.Log ("Re-attempting camera 'goto' function due to possible stop conflict.");
													GoTo (PendingGoTo);
													PendingGoTo = DateTime.MinValue;
												}
											}
										}
									}
								}
								continue;
							}
						} else {
							SeekPos = 0;
						}
						CurPos++;
					} else
						throw new EndOfStreamException ();
				} catch (IOException IOE) {
					// The session is not reconnected after the thread ends, and no more frames
					// arrive.
					Debug.LogWarning ("Camera Thread Terminated - " + IOE.Message + " / " + IOE.StackTrace);
					return;
				} catch (Exception Ex) {
					Debug.Log ("Exception on Camera Processing Thread - " + Ex.Message + " / " + Ex.StackTrace);
					return;
				}
			}
		}
	}


	/// <summary>
	/// Handles feed communications.
	/// </summary>
	void LiveThread() {
		// Handle ongoing stream
		Streaming = true;

		// Uses the same header scan as CommThread. A header that starts with an XML declaration is
		// parsed as a status package. Otherwise its Content-length is taken, the inner loop is
		// left, and the body is read and passed to Callback with only ImageData set.
		Byte[] Seeker = new byte[]{ 13, 10, 13, 10 };

		while (Streaming) {
			// We'll be copying NetworkStream data to this buffer until we find our HTTP Content-length header.
			if (ResponseBuffer == null) ResponseBuffer = new Byte[1048576];
			Int32 MessageLength = 0;
			Int32 SeekPos = 0;
			Int32 CurPos = 0;

			while (true) {
				try {
					if (Communications.Read (ResponseBuffer, CurPos, 1) != 0) {
						if (ResponseBuffer [CurPos] == Seeker [SeekPos]) {
							SeekPos++;
							if (SeekPos == 4) {
								// Found our header break
								Byte[] ReadData = new byte[CurPos - 3];
								System.Buffer.BlockCopy (ResponseBuffer, 0, ReadData, 0, CurPos - 3);
								string DataIn = System.Text.Encoding.ASCII.GetString (ReadData, 0, CurPos - 3);
								string[] ResponseLines = DataIn.Split ('\n');
								// A header shorter than two characters leaves the loop with
								// MessageLength 0, so the outer loop starts a fresh scan.
								if (DataIn.Length < 2)
									break;
								if (DataIn [0] == '<' && DataIn [1] == '?') { // Test for XML Header

									SeekPos = 0;
									CurPos = 0;

									// Status Message
									XmlDocument ResponseMessage = new XmlDocument ();
									ResponseMessage.XmlResolver = null;
									ResponseMessage.LoadXml (DataIn);

									Int32 StatusID = -1;
									StringBuilder ConnStatus = new StringBuilder ();
									XmlNodeList Nodes = ResponseMessage.GetElementsByTagName ("statusitem");
									foreach (XmlNode Nodo in Nodes) {
										StatusID++;
										if (Nodo.Attributes ["value"].Value == "1") {
											if (ConnStatus.Length != 0)
												ConnStatus.Append (" / ");
											try {
												ConnStatus.Append (Nodo.Attributes ["description"].Value);
											} catch {
												switch (Nodo.Attributes ["id"].Value) {
												case "1":
													ConnStatus.Append ("Camera Feed Started");
													break;
												case "2":
													ConnStatus.Append ("Motion Detected");
													break;
												case "3":
													ConnStatus.Append ("Recording");
													break;
												case "5":
													ConnStatus.Append ("Connection Lost");
													break;
												case "6":
													ConnStatus.Append ("Database Failure");
													break;
												case "7":
													ConnStatus.Append ("Disk Space Warning");
													break;
												case "100":
													ConnStatus.Append ("Feed Stopped");
													break;
												}
											}
										}
									}

									SessionStatus = ConnStatus.ToString ();
									// MessageLength is still 0 here, so no body is read, and the
									// outer loop starts again with fresh positions.
									break;
								}

								foreach (string L in ResponseLines) {
									string[] KVP = L.Split (':');
									if (KVP [0].Trim () == "Content-length")
										MessageLength = int.Parse (KVP [1].Trim ());
								}
								break;
							}
						} else {
							SeekPos = 0;
						}
						CurPos++;
					}
				} catch {
					return;
				}
			}

			if (MessageLength > 0) {
				// Next, read in the actual image data
				Byte[] ImageBuffer = new byte[MessageLength];

				Int32 RemainingBytes = MessageLength;
				Int32 CopyPos = 0;
				Int32 ReadSize = 1024;
				while (RemainingBytes > 0) {
					Int32 Read = ReadSize;
					if (RemainingBytes < ReadSize)
						Read = RemainingBytes;
					Read = Communications.Read (ImageBuffer, CopyPos, Read);
					CopyPos += Read;
					RemainingBytes -= Read;
				}

				// Process the new image wait
				FrameData FD = new FrameData ();
				FD.ImageData = ImageBuffer;
				Callback.Invoke (FD);
			}
		}
	}

	/// <summary>
	/// Communications must be set before Login, because Login writes the connect call to it and
	/// reads the reply. Any exception while connecting or logging in makes this return false.
	/// </summary>
	public bool Connect() {
		Client = new System.Net.Sockets.TcpClient ();
		try {
			Client.Connect (Cam.Host, Cam.Port);

			Communications = Client.GetStream ();
			Login ();
		} catch {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each parameter becomes an element named by its key, which is inserted unchanged. The value
	/// is escaped with SecurityElement.Escape, so "a&amp;b" is sent as "a&amp;amp;b". The reply
	/// header is read on the calling thread, and an empty string is returned when none could be
	/// read.
	/// </summary>
	public string CallMethodTextResponse(string Method, Dictionary<string, string> Params = null) {
		// Sends a basic server command
		StringBuilder Command = new System.Text.StringBuilder ();
		Command.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		Command.Append("<methodcall>");
		Command.Append("<requestid>" + ReqID.ToString() + "</requestid>");
		ReqID++;
		Command.Append("<methodname>" + Method + "</methodname>");
		if (Params != null) {
			foreach (KeyValuePair<string, string> KVP in Params) {
				Command.Append("<" + KVP.Key + ">" + System.Security.SecurityElement.Escape (KVP.Value) + "</"+KVP.Key+">");
			}
		}
		Command.Append("</methodcall>");
		Command.Append ("\r\n\r\n");

		Byte[] Output = System.Text.Encoding.ASCII.GetBytes(Command.ToString());
		Communications.Write(Output, 0, Output.Length);

		Byte[] Response = GetResponseText ();
		if (Response!= null)
			return System.Text.Encoding.ASCII.GetString (Response);
		else
			return string.Empty;
	}

	/// <summary>
	/// Writes the same message shape but reads nothing. When the reader thread is running, the
	/// reply goes to it.
	/// </summary>
	public void CallMethod(string Method, Dictionary<string, string> Params = null) {
		// Sends a basic server CMD
		StringBuilder Command = new System.Text.StringBuilder ();
		Command.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		Command.Append("<methodcall>");
		Command.Append("<requestid>" + ReqID.ToString() + "</requestid>");
		ReqID++;
		Command.Append("<methodname>" + Method + "</methodname>");
		if (Params != null) {
			foreach (KeyValuePair<string, string> KVP in Params) {
				Command.Append("<" + KVP.Key + ">" + System.Security.SecurityElement.Escape (KVP.Value) + "</"+KVP.Key+">");
			}
		}
		Command.Append("</methodcall>");
		Command.Append ("\r\n\r\n");

		Byte[] Output = System.Text.Encoding.ASCII.GetBytes(Command.ToString());
		Communications.Write(Output, 0, Output.Length);
	}
		
	/// <summary>
	/// Reads the reply header and body on the calling thread. Returns null when GetResponseImage
	/// finds no body.
	/// </summary>
	public FrameData CallMethodImageResponse(string Method, Dictionary<string, string> Params = null) {
		// Sends a command to the XProtect Server and returns an image
		StringBuilder Command = new System.Text.StringBuilder ();
		Command.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		Command.Append("<methodcall>");
		Command.Append("<requestid>" + ReqID.ToString() + "</requestid>");
		ReqID++;
		Command.Append("<methodname>" + Method + "</methodname>");
		if (Params != null) {
			foreach (KeyValuePair<string, string> KVP in Params) {
				Command.Append("<" + KVP.Key + ">" + System.Security.SecurityElement.Escape (KVP.Value) + "</"+KVP.Key+">");
			}
		}
		Command.Append("</methodcall>");
		Command.Append ("\r\n\r\n");

		Byte[] Output = System.Text.Encoding.ASCII.GetBytes(Command.ToString());
		Communications.Write(Output, 0, Output.Length);

		return GetResponseImage ();
	}

	/// <summary>
	/// Holds the time of the last goto sent through GetFrameNear, or MinValue when no goto is
	/// awaiting an image. It is written here and cleared on the reader thread.
	/// </summary>
	DateTime PendingGoTo = DateTime.MinValue;
	/// <summary>
	/// The goto is written before the time is recorded.
	/// </summary>
	public void GetFrameNear(DateTime DT) {
		// ask camera to go to time read image
		GoTo (DT);
		PendingGoTo = DT;
	}

	/// <summary>
	/// Sends the connect call and writes the reply only to the console. The reader thread then
	/// starts whatever the reply says.
	/// </summary>
	public void Login() {
		Debug.Log ("Authenticating with Milestone XProtect Security Camera @ " + Cam.Host + ":" + Cam.Port + " - " + Cam.Name);

		// Authenticate to Camera
		Dictionary<string, string> Params = new Dictionary<string, string> ();
		if (Srv.AuthMethod == XProtectServer.XProtectAuthMethod.Basic) {
			Params.Add ("username", Srv.Username);
			Params.Add ("password", Srv.Password);
		} else {
			// With token authentication the username and password fields carry fixed text, and the
			// camera guid and token go into connectparam below.
			Params.Add ("username", "Using");
			Params.Add ("password", "Tokens");
		}
		Params.Add ("cameraid", Cam.Guid);
		Params.Add ("alwaysstdjpeg", "yes");
		if (Srv.AuthMethod != XProtectServer.XProtectAuthMethod.Basic)
			Params.Add ("connectparam", "id=" + Cam.Guid + "&connectiontoken=" + Srv.AuthToken);
		string Response = CallMethodTextResponse ("connect", Params);

		Console.WriteLine ("Connection Response: " + Response);

		// Started only after the connect reply has been read, so CommThread cannot take that
		// reply.
		StreamThread = new Thread (CommThread);
		StreamThread.Start ();
	}

	public void GoTo(DateTime DT) {
		// Sends a basic server CMD
		Dictionary<string, string> Params = new Dictionary<string, string> ();
		// Takes whole seconds since the Unix epoch in UTC, truncated by the Int32 cast, and scales
		// them to milliseconds. A time 1.75 s after the epoch gives 1, then 1000, so fractions of
		// a second are dropped.
		Int64 Time = (Int32)(DT.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
		Time *= 1000;
		Params.Add ("time", Time.ToString ());
		CallMethod("goto", Params);
	}

	/// <summary>
	/// Returns the header bytes without the end-of-header sequence. Returns null when the stream
	/// ends or a read throws, and reads no body.
	/// </summary>
	public byte[] GetResponseText() {
		// We'll be copying NetworkStream data to this buffer until we find our HTTP header
		if (ResponseBuffer == null) ResponseBuffer = new Byte[1048576];
		Byte[] Seeker = new byte[]{ 13, 10, 13, 10 };
		Int32 SeekPos = 0;
		Int32 CurPos = 0;

		while (true) {
			try {
				if (Communications.Read (ResponseBuffer, CurPos, 1) != 0) {
					if (ResponseBuffer [CurPos] == Seeker [SeekPos]) {
						SeekPos++;
						if (SeekPos == 4) {
							// Found our header break
							Byte[] Response = new byte[CurPos - 3];
							System.Buffer.BlockCopy (ResponseBuffer, 0, Response, 0, CurPos - 3);
							return Response;
						}
					} else {
						SeekPos = 0;
					}
					CurPos++;
				} else
					return null;
			} catch {
				return null;
			}
		}
	}

	/// <summary>
	/// Parses the header's length and time keys, then reads the body in chunks. Returns null when
	/// Content-length is missing or zero, or when reading the header throws.
	/// </summary>
	public FrameData GetResponseImage() {
		// Data Buffer to Hold the incoming image
		FrameData Output = new FrameData ();

		// We'll be copying NetworkStream data to this buffer until we find our HTTP header
		if (ResponseBuffer == null) ResponseBuffer = new byte[1048576];
		Int32 MessageLength = 0;
		Int64 TimePos = 0;
		Int64 TimePosN = 0;
		Int64 TimePosP = 0;
		Byte[] Seeker = new byte[]{ 13, 10, 13, 10 };
		Int32 SeekPos = 0;
		Int32 CurPos = 0;

		while (true) {
			try {
				if (Communications.Read (ResponseBuffer, CurPos, 1) != 0) {
					if (ResponseBuffer [CurPos] == Seeker [SeekPos]) {
						SeekPos++;
						if (SeekPos == 4) {
							// Found our header break
							Byte[] ReadData = new byte[CurPos - 3];
							System.Buffer.BlockCopy (ResponseBuffer, 0, ReadData, 0, CurPos - 3);
							string DataIn = System.Text.Encoding.ASCII.GetString (ReadData, 0, CurPos-3);
							string[] ResponseLines = DataIn.Split ('\n');

							// Content Length Section
							foreach (string L in ResponseLines) {
								string[] KVP = L.Split (':');
								if (KVP [0].Trim () == "Content-length")
									MessageLength = int.Parse (KVP [1].Trim ());
								if (KVP [0].Trim () == "Prev")
									TimePosP = Int64.Parse (KVP [1].Trim ());
								if (KVP [0].Trim () == "Current")
									TimePos = Int64.Parse (KVP [1].Trim ());
								if (KVP [0].Trim () == "Next")
									TimePosN = Int64.Parse (KVP [1].Trim ());
							}

							break;
						}
					} else {
						SeekPos = 0;
					}
					CurPos++;
				}
			} catch (Exception E) {
				Debug.LogError (E.Message + " / " + E.StackTrace);
				return null;
			}
		}

		if (MessageLength > 0) {
			// Next, read in the actual image data
			Byte[] ImageBuffer = new byte[MessageLength];

			Int32 RemainingBytes = MessageLength;
			Int32 CopyPos = 0;
			Int32 ReadSize = 1024;
			while (RemainingBytes > 0) {
				Int32 Read = ReadSize;
				if (RemainingBytes < ReadSize)
					Read = RemainingBytes;
				Read = Communications.Read (ImageBuffer, CopyPos, Read);
				CopyPos += Read;
				RemainingBytes -= Read;
			}

			Output.ImageData = ImageBuffer;
			Output.Next = TimePosN;
			Output.Prev = TimePosP;
			Output.Current = TimePos;
			return Output;
		} else {
			return null;
		}
	}
}

/// <summary>
/// Port defaults to 80, and Parent supplies the credentials used by Login.
/// </summary>
public class XProtectCamera : IComparable<XProtectCamera>
{
	public string Name;

	public string Guid;

	public string Host;
	public int Port = 80;
	public XProtectServer Parent;

	public XProtectCamera() {
	}

	/// <summary>
	/// What comparison do we use between cameras to sort them?
	/// </summary>
	public int CompareTo(XProtectCamera other) {
		// Orders cameras by Name with string.CompareTo, which compares culture-sensitively. A null
		// other throws.
		return Name.CompareTo (other.Name);
	}

	/// <summary>
	/// Each call opens a new connection and session. Returns null when Connect fails.
	/// </summary>
	public XProtectCamSession StartSession() {
		XProtectCamSession S = new XProtectCamSession(this);
		if (S.Connect ())
			return S;
		return null;
	}
}

public class MilestoneCameraService : CameraHost {

	MilestoneCameras MC;

	public MilestoneCameraService() {
		
	}

	/// <summary>
	/// Reads Parameters entries 1 to 3, so the array needs at least four entries. Returns true
	/// without waiting for cameras; IsConnected reports that later.
	/// </summary>
	public bool Connect(string[] Parameters, GameObject Host) {
		MC = Host.AddComponent<MilestoneCameras> ();
		MC.ServerURL = Parameters[1];
		MC.Username = Parameters[2];
		MC.Password = Parameters[3];
		return true;
	}

	/// <summary>
	/// Searches by exact name, so with duplicate names the first match wins. Returns a new wrapper
	/// on each call, or null when no name matches.
	/// </summary>
	public NetworkCamera GetCamera(string S) {
		foreach (XProtectCamera XPC in MC.Server.Cameras) {
			if (XPC.Name == S)
				return new MilestoneCameraWrapper (XPC);
		}
		return null;
	}

	public string[] GetCameraList() {
		return MC.Cameras.ToArray ();
	}

	/// <summary>
	/// True once MC.Cameras has at least one entry.
	/// </summary>
	bool CameraHost.IsConnected() {
		if (MC.Cameras.Count > 0)
			return true;
		else
			return false;
	}
}

class MilestoneCameraWrapper : NetworkCamera {
	XProtectCamera Cam;

	/// <summary>
	/// Initializes a new instance of the <see cref="MilestoneCameraWrapper"/> class.
	/// </summary>
	public MilestoneCameraWrapper(XProtectCamera C) {
		Cam = C;
	}

	public CameraFeed GetFeed() {
		// A failed connection passes a null session. The feed's Start and FrameAt then return
		// false, and GetStatus reports "Connection Failed".
		return new MilestoneFeedWrapper (Cam.StartSession ());
	}
}

class MilestoneFeedWrapper : CameraFeed {
	XProtectCamSession Sess;
	CameraFeed.HistoryFeedUpdate UpdateFunction;
	/// <summary>
	/// The last time passed to FrameAt. Asking again for the same time returns at once.
	/// </summary>
	DateTime WorkingRequest = DateTime.MinValue;
	/// <summary>
	/// Time.time when the last goto was sent, or -1 when no request is outstanding.
	/// </summary>
	float LastRequestTime = -1f;
	/// <summary>
	/// The newest time waiting to be sent, or MinValue when nothing is queued.
	/// </summary>
	DateTime QueuedNextRequest = DateTime.MinValue;
	bool Playback = true;

	public MilestoneFeedWrapper(XProtectCamSession S) {
		Sess = S;
	}

	/// <summary>
	/// Runs on the session's reader thread. A Prev of 1500 becomes 1.5 s after the epoch in UTC.
	/// After the consumers run, the feed is marked idle and any queued time is sent.
	/// </summary>
	void FrameUpdate(XProtectCamSession.FrameData Frm) {
		DateTime P = new DateTime (1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds (Frm.Prev);
		DateTime N = new DateTime (1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds (Frm.Next);
		if (UpdateFunction != null) {
			UpdateFunction.Invoke (Frm.ImageData, P, N);
		}

		if (FrameCallback != null)
			FrameCallback.Invoke(Frm.ImageData);

		// Mark our camera as available again and handle any queued requests.
		LastRequestTime = -1f;
		if (QueuedNextRequest != DateTime.MinValue) {
			Sess.GetFrameNear (QueuedNextRequest);
			QueuedNextRequest = DateTime.MinValue;
		}
	}

	public override string GetStatus() {
		if (Sess == null)
			return "Connection Failed";
		return Sess.SessionStatus;
	}

	public override CameraSystem.CamFeedType GetFeedType() {
		return CameraSystem.CamFeedType.texturesequence;
	}

	public override string GetFeedURL() {
		throw new NotSupportedException ();
	}

	public override bool IsPlaying() {
		return Playback;
	}
		
	/// <summary>
	/// Starts the feed.
	/// </summary>
	/// <returns><c>true</c>, if feed started, <c>false</c> otherwise.</returns>
	public override bool Start(CameraFeed.FeedUpdate Upd = null) {
		// In XProtect, this is Start Live
		if (Sess == null)
			return false;
		Playback = true;
		if (Upd != null) {
			FrameCallback = Upd;
		}
		Sess.SetCallback (FrameUpdate);
		Sess.StartLive ();
		return true;
	}

	/// <summary>
	/// Close the instance.
	/// </summary>
	public override void Close() {
		// Stop the background thread
		if (Sess != null)
			Sess.Close();
	}

	/// <summary>
	/// Stops the feed.
	/// </summary>
	/// <returns><c>true</c>, if feed stopped.</returns>
	public override bool Stop() {
		// In XProtect, this is Stop Live
		Playback = false;
		if (Sess != null)
			Sess.StopLive ();
		return true;
	}

	/// <summary>
	/// Requests the frame at the specified point in time
	/// </summary>
	/// <param name="DT">Requested time.</param>
	/// <param name="Upd">Update.</param>
	public override bool FrameAt(DateTime DT, CameraFeed.HistoryFeedUpdate Upd) {
		// Example: calls at 0, 0.4 and 0.7 s with no reply yet. The first sends a goto, and the
		// next two only replace the queued time. The reply's FrameUpdate then sends the 0.7 s
		// request. If no reply comes within 1 s, the next call sends its time directly and
		// restarts the timer.
		if (Sess == null)
			return false;
		// Check to see if we're already processing this request
		if (WorkingRequest == DT)
			return true;

		// Set the callback function to this update one
		Sess.SetCallback (FrameUpdate);
		UpdateFunction = Upd;

		if (LastRequestTime != -1f) {
			// If our work timer is less than 1 second, don't perform another request.
			if (Time.time - LastRequestTime > 1) {
				LastRequestTime = -1;
				QueuedNextRequest = DT;
				// True unless DT itself is MinValue.
				if (QueuedNextRequest != DateTime.MinValue) {
					// Perform the newest request only
					Debug.Log ("Queueing Additional Request...");
					Sess.GetFrameNear (QueuedNextRequest);
					QueuedNextRequest = DateTime.MinValue;
					LastRequestTime = Time.time;
				}
			} else {
				QueuedNextRequest = DT;
			}
		} else {
			Sess.GetFrameNear (DT);
			QueuedNextRequest = DateTime.MinValue;
			LastRequestTime = Time.time;
		}
		// Recorded even when the request was only queued.
		WorkingRequest = DT;
		return true;
	}
}
