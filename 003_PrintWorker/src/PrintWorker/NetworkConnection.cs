using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.WebSockets ;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml.Serialization ;
using Microsoft.Win32;
using PrintWorker.PX940;
using PrintWorker.VLabel;
using SuperSocket.ClientEngine;

namespace PrintWorker
{
	public class NetworkConnection
	{
		private string strData;
		private int receive;
		private IPEndPoint ipep;
		private Socket socket;
		private IPAddress ipAddress;
		private int port ;

		/// <summary>
		/// Errors from building the endpoint or socket are only logged, so the socket can still be
		/// null when OpenPort is called.
		/// </summary>
		public NetworkConnection(IPAddress ipAddress, int port)
		{
			try
			{
				this.ipAddress = ipAddress;
				this.port = port ;
                ipep = new IPEndPoint(ipAddress, port);
                socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
			catch (Exception e)
			{
				Debug.WriteLine(e.Message);
			}
		}

		~NetworkConnection()
		{
			Debug.WriteLine("Disconnecting from server...");
		}

		/// <summary>
		/// The socket must have been created in the constructor; the stream that every later send
		/// and receive uses exists only after this connects.
		/// </summary>
		public bool OpenPort()
		{
			bool isConnected = false;

			try
			{
                socket.Connect(ipep);
                isConnected = socket.Connected;
                ns = new NetworkStream(socket);
            }
			catch(SocketException e)
			{
				Debug.WriteLine("Connect to IP:" + ipAddress?.ToString() + ", Port:" + port + " failed.");
                Debug.WriteLine(e.ToString());
                return false;
			}
			catch(Exception ex)
			{
                Debug.WriteLine(ex.ToString());
                return false;
            }
            return isConnected;
		}
		

		// Send command to printer and receive responses outside feedback channel
		public string SendReceive(string command, string responsePattern, bool retrieveImage)
		{
			System.Timers.Timer intervalTimer = null;
			string responseMessage = string.Empty ;
			bool isCmdSent = false;
			byte[] readBuffer = null;
			MemoryStream ms = new MemoryStream();
			if (retrieveImage)
			{
				readBuffer = new byte[1024 * 1024];
			}
			else
			{
				readBuffer = new byte[1024];
			}
			
			try
			{

				// Set output expiration time to 10 seconds (this value can be incremented, depending on the inspection speed of your system)
				intervalTimer = new System.Timers.Timer(10000);
				// A single shot: the timer fires once, 10 seconds after Start, and sets the
				// timeout flag.
				intervalTimer.AutoReset = false;
				intervalTimer.Enabled = false;
				intervalTimer.Elapsed += new System.Timers.ElapsedEventHandler(intervalTimer_Elapsed);
				intervalTimeout = false;

				if (InspectorPX940.CommandChannelConnected())
				{
					isCmdSent = SendCommand(command);
					if (!isCmdSent)
					{
						// send command error
						return responseMessage;
					}

					intervalTimer.Enabled = true;
					intervalTimer.Start();

					while (true)
					{
						if (InspectorPX940.CommandChannelConnected())
						{
							System.Threading.Thread.Sleep(50);

							Debug.WriteLine("Begin to receive data");
							// Locking this instance keeps the receive loops on the same connection
							// from reading the stream at once.
							lock (this)
							{
								while (ns.DataAvailable && ns.CanRead)
								{
									try
									{
										receive = ns.Read(readBuffer, 0, readBuffer.Length);
										if (receive != 0)
										{
											// Each chunk is added to the memory stream, and the
											// whole reply so far is searched for the end tag.
											strData = System.Text.Encoding.GetEncoding(28591).GetString(readBuffer, 0, receive);
											ms.Write(readBuffer, 0, receive);
										}

										// Wait for Message, InspectionOrder and InspectionResult element
										if (System.Text.Encoding.GetEncoding(28591).GetString(ms.ToArray()).IndexOf("</VII>") > -1)
										{
											byte[] resByte = ms.ToArray();
											responseMessage = System.Text.Encoding.GetEncoding(28591).GetString(resByte, 0, resByte.Length);
											ns.Flush();
											break;
										}

									}

									catch (System.IO.IOException e)
									{
										Debug.WriteLine(e.Message + " " + e.StackTrace);
										ns.Close();
										return responseMessage;
									}
								}

							}

							// Leaving this loop takes a reply matching the pattern, the timeout
							// flag, or a lost connection; until then it polls every 50 ms.
							if (System.Text.RegularExpressions.Regex.Match(responseMessage, responsePattern, RegexOptions.Singleline).Success)
							{
								break;
							}
                            else if(intervalTimeout)
                            {
                                responseMessage = "";
                                break;
                            }
						}
						else
						{
							// connection lost
							break;
						}
					}
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Please setup connection for command channel.");

                }
			}
			finally
			{
				if (InspectorPX940.CommandChannelConnected())
				{
					intervalTimer.Dispose();
					ms.Flush();
					ms.Close();
					ns.Flush();

				}
			}

			return responseMessage;
		}

		public bool SendCommand(string command)
		{
			bool isCmdSent = false;
			
			if(ns.CanWrite)
			{
				// The byte count is the string's length, which equals the ASCII byte count only
				// when each character encodes to one byte.
				ns.Write(System.Text.Encoding.ASCII.GetBytes(command), 0, command.Length);
				ns.Flush();
				isCmdSent = true;
			}

			return isCmdSent;
		}

		// Receive data by feedback channel
		public void ReceiveFeedbackData()
		{
			// Cache VII segments
			string temp = string.Empty;

			try
			{
				while (true)
				{
					if (InspectorPX940.FeedbackChannelConnected())
					{
						byte[] readBuffer = new byte[8192];
						string strData = string.Empty;

						lock (this)
						{
							while (ns.DataAvailable && ns.CanRead)
							{
								try
								{
									int readCount = ns.Read(readBuffer, 0, readBuffer.Length);
									if (readCount != 0)
									{
										strData = System.Text.Encoding.ASCII.GetString(readBuffer, 0, readCount);

										// Cache VII segments
										temp += strData;

									}

									// The event fires once the cache holds the closing tag,
									// wherever it falls in a read; text after it stays
									// cached for the next message.
									if (temp.IndexOf("</VII>\n") > -1)
									{
										ns.Flush();
										while (FeedbackDataReceive != null && temp.IndexOf("</VII>\n") > -1)
										{
											int cut = temp.IndexOf("</VII>\n") + 7;
											byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(temp.Substring(0, cut));
											// The cache is trimmed only when a handler is
											// attached, so with no subscriber, messages keep
											// piling up in it.
											temp = temp.Substring(cut);
											FeedbackDataReceive(this, new DataReceiveEventArgs(dataBytes));
										}
										break;
									}
								}
								catch (System.IO.IOException e)
								{
									Debug.WriteLine(e.Message + " " + e.StackTrace);
									ns.Close();
								}
							}
						}
					}
					else
					{
						break;
					}
				}

			}
			catch(Exception e)
			{
				Debug.WriteLine(e.ToString());
				ns.Close();
			}
			finally
			{
				if (InspectorPX940.FeedbackChannelConnected())
				{
					ns.Flush();
				}
			}
		}

		// Receive data by Image channel
		public void ReceiveImageData()
		{
			// Cache VII segments
			string temp = "";
			// Cache byte stream that cannot be paresed (image transfer channel) as VII segments in multiple get cycles
			byte[] imgBuffer = new byte[1024 * 1024];

			try
			{
				
				Debug.WriteLine("Waiting data from printer ... ");
				while (true)
				{
					if (InspectorPX940.ImageChannelConnected())
					{
						// Cache string that cannot be longer than buffer size, not a complete VII segment
						String strData = "";
						// Cache buffer stream that cannot be longer than buffer size, not a complete VII segment
						MemoryStream ms = new MemoryStream() ;
						// Cache string that cannot be longer than buffer size, not a complete VII segment
						string remainStrData = "" ;
						bool isRemain = false ;

						lock (this)
						{
							while (ns.DataAvailable && ns.CanRead)
							{
								try
								{
									int readCount = ns.Read(imgBuffer, 0, imgBuffer.Length);
									if (readCount != 0)
									{
										// Code page 28591 is Latin-1, which maps each byte 0-255
										// to one character and back, so binary image data survives
										// the round trip through a string.
										strData = System.Text.Encoding.GetEncoding(28591).GetString(imgBuffer, 0, readCount);
										ms.Write(imgBuffer, 0, readCount) ;
									}

									// Only the latest read is checked first; if the tag was split
									// across two reads, joining the text cached from earlier
									// cycles with this cycle's bytes finds it.
									bool isCompletedVII = (strData.IndexOf("</VII>") > -1 );
									if (!isCompletedVII)
									{
										// Get VII segments
										String temp2 = temp + System.Text.Encoding.GetEncoding(28591).GetString(ms.ToArray()) ;

										isCompletedVII = (temp2.IndexOf("</VII>") > -1) ;
									}

									// Wait for Message, InspectionOrder and InspectionResult segments in VII
									if ( isCompletedVII )
									{
										// Add new buffer to previous cached buffer data as a complete buffer
										string msData = System.Text.Encoding.GetEncoding(28591).GetString(ms.ToArray()) ;
										string data = temp + msData ;
										// All cache data comsumend
										temp = "" ;

										// Multiple feedbacks (VII segments) in single feedback stream
										while (data.IndexOf("</VII>\n") > -1)
										{
											// The closing tag "</VII>" is 6 characters; index + 7
											// also takes the one character after it, the newline
											// the feedback channel ends messages with. An index of
											// 100 cuts 107 characters, 0 through 106.
											int index = data.IndexOf("</VII>\n");

											// Get the single VII segment parsed from feedback stream
											string tempdata1 = data.Substring(0, index + 7);

											// convert string to byte array using Latin1 code
											byte[] imgBytes = System.Text.Encoding.GetEncoding(28591).GetBytes(tempdata1);

											
												try
												{
													// Notify data received active to trigger DataReceive event handler
													if (ImageDataReceive != null)
													{
														ImageDataReceive(this, new DataReceiveEventArgs(imgBytes));
													}
												}
												catch (Exception e)
												{
													// parser error
													Debug.WriteLine("Error processing one image: " + e.Message);
												}
												
											

											// Remove the complete VII segment from the buffer stream
											data = data.Substring(index + 7);
										}

										// Process the remain cache
										remainStrData = data ;
										isRemain = true ;
										
										break;
									}

								}
								catch (System.IO.IOException e)
								{
									Debug.WriteLine(e.Message + " " + e.StackTrace);
									ns.Close();
								}
							}
						}

						// Save and cache the data that is longer than buffer size ; 
						if (isRemain) {
							temp = remainStrData ;

							isRemain = false ;
						} else {
							// Cache VII segment if not complete
							if ( ms.Length > 0 ) {
								temp += System.Text.Encoding.GetEncoding(28591).GetString(ms.ToArray()) ;
							}

						}

						// disposing memeory stream
						ms.Close() ;

						
					}
					else
					{
						break;
					}
				}

			}
			catch(Exception e)
			{
				Debug.WriteLine(e.ToString());
				ns.Close();
			}
			finally
			{
				if (InspectorPX940.ImageChannelConnected())
				{
					ns.Flush();
				}
			}
		}

		

		// Close connection
		public void ClosePort()
		{
			// Shutdown comes before Close so both directions end in order; it throws if the socket
			// was never connected.
			socket.Shutdown(SocketShutdown.Both);
			ns.Close();
			socket.Close();
		}

		private void intervalTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			intervalTimeout = true;
		}

		// VII segment data received event handling
		public event FeedbackDataReceiveHandler FeedbackDataReceive;
		public delegate void FeedbackDataReceiveHandler(object sender, PX940.DataReceiveEventArgs e);

		// Image segment (in VII IOrder.image) data received event handling
		public event ImageDataReceiveHandler ImageDataReceive;
		public delegate void ImageDataReceiveHandler(object sender, PX940.DataReceiveEventArgs e);

		private NetworkStream ns = null;
		private bool intervalTimeout = false;
	}
}
