/*
 * Implements a minimal HTTP/1.1 GET client over a raw TCP socket on port 80, for callers that
 * drive it through Begin/End pairs with callbacks. BeginGetResponse resolves the host and
 * connects, then the chain runs OnConnected, SendRequest, OnSend, Recieve and OnRecieve. OnRecieve
 * keeps receiving until the blank line that ends the headers arrives, then raises the response
 * callback. The caller then reads the body with BeginReadStream/EndReadStream pairs, and the first
 * reads serve body bytes that arrived together with the headers. One error callback is shared by
 * every stage, and Close disposes the socket and all three event-arg objects.
 */
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Ionic.Zip;
using System.Security.Cryptography.X509Certificates;

public class GTHttpWebRequest
{
    /// <summary>
    /// Carries only the caller's state object back into the response, stream and error callbacks.
    /// </summary>
    public class AsyncResult
    {
        public object AsyncState;
    }

    public delegate void AsyncCallback(AsyncResult ar);
    public delegate EndPoint NewDnsEndPoint_( string host, int port );
    public enum Method{
        GET
    }

	/// <summary>
	/// Size of each receive during the header phase; body reads use the caller's buffer instead.
	/// </summary>
	private const int MAX_BUFFER_SIZE = 2048;


    private string m_url;
    
    private AsyncCallback m_callback_response;
    private object m_state_response;

    private Socket m_socket;
    private EndPoint m_EndPoint;
    private SocketAsyncEventArgs m_connect_args;
    private SocketAsyncEventArgs m_send_args;
    private SocketAsyncEventArgs m_recv_args;

	private byte[] m_recv_buffer;

    private Method m_method;
	private string m_range;

    /// <summary>
    /// Header text up to and including the terminating CRLF CRLF; it stays null until that
    /// terminator has been found.
    /// </summary>
    private string m_response;
    /// <summary>
    /// Every byte received during the header phase, which can include the first body bytes;
    /// m_header_length is the offset where the body starts.
    /// </summary>
    private byte[] m_data;
    private int m_data_size;
    private int m_header_length;

    private AsyncCallback m_callback_stream;
    private AsyncCallback m_callback_error;
    private object m_state_stream;
    /// <summary>
    /// Byte count of the last BeginReadStream, returned by EndReadStream.
    /// </summary>
    private int m_recieved_stream;
    /// <summary>
    /// How many buffered body bytes in m_data after the header have already been handed out.
    /// </summary>
    private int m_stream_in_response_readed;
    private int m_content_readed;


    public GTHttpWebRequest( string url )
    {
        m_url = url;

        m_method = Method.GET;
		m_range = null;
        m_response = null;
        m_data = null;
        m_data_size = 0;
        m_header_length = 0;

        m_callback_stream = null;
        m_state_stream = null;
        m_recieved_stream = 0;
        m_stream_in_response_readed = 0;
        m_content_readed = 0;

        m_connect_args = new SocketAsyncEventArgs();
        m_connect_args.Completed += new System.EventHandler<SocketAsyncEventArgs>( OnConnected );
        
        m_send_args = new SocketAsyncEventArgs();
        m_send_args.Completed += new System.EventHandler<SocketAsyncEventArgs>( OnSend );
        
        m_recv_args = new SocketAsyncEventArgs();
        m_recv_args.Completed += new System.EventHandler<SocketAsyncEventArgs>( OnRecieve );

		m_recv_buffer = new byte[MAX_BUFFER_SIZE];
    }

    public void BeginGetResponse( object state, AsyncCallback callback_response, AsyncCallback callback_error )
    {
        m_state_response = state;
        m_callback_response = callback_response;
        m_callback_error = callback_error;
        
        string host = GetHostName();
        // The port is always 80, and the DNS lookup in NewDnsEndPoint blocks the calling thread.
        m_connect_args.RemoteEndPoint = NewDnsEndPoint( host, 80 );
        m_EndPoint = m_connect_args.RemoteEndPoint;
        m_socket = new Socket( m_EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
        m_connect_args.UserToken = m_state_response;
        // ConnectAsync returns false when it finishes synchronously, and then Completed is not
        // raised, so the handler is called directly; the send and receive calls below follow the
        // same pattern.
        if ( !m_socket.ConnectAsync( m_connect_args ) ) {
            OnConnected( this, m_connect_args);
        }
    }


    // Get response

    private void OnConnected( object s, SocketAsyncEventArgs e )
    {
        if ( e.SocketError != SocketError.Success ) {
            GTDebug.LogError("GTHttpWebRequest::OnConnected error=" + e.SocketError.ToString());

            Close();
            if (m_callback_error != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_response;
                m_callback_error.Invoke( ar );
            }

            return;
        }

        SendRequest();
    }

    public void Close()
    {
        if ( m_socket != null ) {
            GTDebug.Log("close socket");
            m_socket.Close();
            m_socket = null;
        }
        // All three event-arg objects are disposed here, so an instance can serve only one
        // request.
        m_connect_args.Dispose();
        m_send_args.Dispose();
        m_recv_args.Dispose();
    }

	public void AddRange( int from, int to )
	{
		// Has effect only before the request is sent; AddRange(0, 1023) adds "Range:
		// bytes=0-1023\r\n" to the request.
		m_range = new StringBuilder("Range: bytes=").Append( from ).Append("-").Append( to ).Append("\r\n").ToString();
	}

    private string GetHostName()
    {
        string host = m_url.Substring( m_url.IndexOf("://") + 3 );
        host = host.Substring( 0, host.IndexOf("/") );
        return host;
    }
    
    private string GetPage()
    {
        string page = m_url.Substring( m_url.IndexOf("://") + 3 );
        page = page.Substring( page.IndexOf("/") );
        return page;
    }

    private void SendRequest()
    {
        StringBuilder request = new StringBuilder();
        request.Append( m_method.ToString() ).Append( " " ).Append( GetPage() ).Append(" HTTP/1.1").Append("\r\n");
        request.Append( "Host: " ).Append( GetHostName() ).Append( "\r\n" );
		if ( m_range != null ) {
			request.Append( m_range );
		}
        request.Append( "Content-Type: application/x-www-form-urlencoded\r\n" );
        // The empty line after Content-Length ends the request headers, and no body follows.
        request.Append( "Content-Length: " ).Append( 0 ).Append( "\r\n\r\n" );
        m_send_args.RemoteEndPoint = m_EndPoint;
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes( request.ToString() );
        m_send_args.SetBuffer( buffer, 0, buffer.Length );
        m_send_args.UserToken = m_state_response;
        if ( !m_socket.SendAsync( m_send_args ) ) {
            OnSend( this, m_send_args);
        }
        GTDebug.Log("send request: " + request.ToString());
    }

    private void OnSend( object s, SocketAsyncEventArgs e )
    {
        if ( e.SocketError != SocketError.Success ) {
            GTDebug.LogError("GTHttpWebRequest::OnSend error=" + e.SocketError.ToString());
            
            Close();
            if (m_callback_error != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_response;
                m_callback_error.Invoke( ar );
            }
            
            return;
        }

        Recieve();
    }


    private void Recieve()
    {
		m_recv_args.RemoteEndPoint = m_EndPoint;
		m_recv_args.SetBuffer( m_recv_buffer, 0, m_recv_buffer.Length );
		m_recv_args.UserToken = m_state_response;
		if ( !m_socket.ReceiveAsync( m_recv_args ) ) {
			OnRecieve( this, m_recv_args );
		}
    }

    private void OnRecieve( object s, SocketAsyncEventArgs e )
    {
        if ( e.SocketError != SocketError.Success ) {
            GTDebug.LogError("GTHttpWebRequest::OnRecieve error=" + e.SocketError.ToString());
            
            Close();
            if (m_callback_error != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_response;
                m_callback_error.Invoke( ar );
            }
            
            return;
        }
		
        // Grows m_data by the bytes just received, so a header split across several receives is
        // rebuilt in order.
        byte[] buffer = new byte[m_data_size + e.BytesTransferred];
        if ( m_data != null ) {
            System.Array.Copy( m_data, buffer, m_data_size );
        }
        System.Array.Copy( e.Buffer, 0, buffer, m_data_size, e.BytesTransferred );
        m_data = buffer;
        m_data_size = buffer.Length;

        // Four bytes or fewer cannot yet be checked for the "HTTP" status-line prefix, so reading
        // continues.
        if ( m_response == null && m_data_size <= 4 && e.BytesTransferred > 0 ) {
            Recieve();
        }
        else if ( m_response == null && e.BytesTransferred > 0
            && m_data[0] == 'H' 
            && m_data[1] == 'T'
            && m_data[2] == 'T'
            && m_data[3] == 'P' ) {
            
            // Looks for CR LF CR LF (13 10 13 10); if it starts at index 196, m_header_length
            // becomes 200 and m_response covers bytes 0 to 199.
            for ( int i = 0; i < m_data_size - 3; i++ ) {
                if ( m_data[i] == 13
                	&& m_data[i + 1] == 10
                    && m_data[i + 2] == 13
                    && m_data[i + 3] == 10 ) {
                    m_header_length = i + 4;
                    m_response = System.Text.Encoding.UTF8.GetString( m_data, 0, m_header_length );
                    
                    GTDebug.Log("GTHttpWebRequest::OnRecieve get response=" + m_response);
                    
                    if ( m_callback_response != null ) {
                        AsyncResult ar = new AsyncResult();
                        ar.AsyncState = m_state_response;
                        m_callback_response.Invoke( ar );
                    }
                    
                    break;
                }
            }
            
            // No terminator yet, so the whole buffer is rescanned from the start after the next
            // receive.
            if ( m_response == null ) {
                Recieve();
            }
            
        }
        else {
            // Reached when the peer closes with zero bytes before the headers are complete, or
            // when the data does not begin with "HTTP".
            GTDebug.LogError("response error");
            
            Close();
            if (m_callback_error != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_response;
                m_callback_error.Invoke( ar );
            }
            
            return;
        }

    }

    public string EndGetResponse()
    {
        return m_response;
    }


    // content length

    public int GetResponseContentLength()
    {
        string key_content_length = "Content-Length: ";
        // For "Content-Length: 1234\r\n" this takes the text after the key up to the next CRLF and
        // converts "1234"; the key match ignores case.
        string value_content_length = m_response.Substring( m_response.IndexOf( key_content_length, System.StringComparison.OrdinalIgnoreCase ) + key_content_length.Length );
        string value_content_length_CR = value_content_length.Substring( 0, value_content_length.IndexOf( "\r\n" ) );
        return System.Convert.ToInt32( value_content_length_CR );
    }

    public string GetResponseHeader( string key )
    {
        // Returns the whole line without the leading CRLF, e.g. "ETag: abc" rather than just the
        // value, or null when the key is absent.
        int p = m_response.IndexOf( "\r\n" + key + ":", System.StringComparison.OrdinalIgnoreCase );
        if ( p >= 0 ) {
            string value = m_response.Substring( p + 2 );
            return value.Substring( 0, value.IndexOf( "\r\n" ) );
        }
        return null;
    }

    // response body

    public void BeginReadStream( byte[] buffer, int offset, int count, object state, AsyncCallback callback_stream, AsyncCallback callback_error )
    {
        m_state_stream = state;
        m_callback_stream = callback_stream;
        m_callback_error = callback_error;

        // After Close the socket is null, so zero bytes are reported, which the caller sees
        // through EndReadStream as end of stream.
        if ( m_socket == null ) {
            m_recieved_stream = 0;
            
            if (m_callback_stream != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_stream;
                m_callback_stream.Invoke( ar );
            }
            
            return;
        }

        // Buffered body bytes are served before the socket is read; with 100 leftover bytes and
        // count 64, the first call copies 64 and the second copies 36.
        if (m_header_length < m_data_size && m_stream_in_response_readed < m_data_size - m_header_length) {
            int remain = m_data_size - m_header_length - m_stream_in_response_readed;
            if ( remain > count ) {
                m_recieved_stream = count;
            }
            else {
                m_recieved_stream = remain;
            }
            System.Array.Copy( m_data, m_header_length + m_stream_in_response_readed, buffer, offset, m_recieved_stream );
            m_stream_in_response_readed += m_recieved_stream;
            
            if (m_callback_stream != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_stream;
                m_callback_stream.Invoke( ar );
            }
        }
        else {

            // A fresh event-args object is created for each socket read, and OnReadStream disposes
            // it on both success and failure.
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();

            args.RemoteEndPoint = m_EndPoint;
            args.SetBuffer( buffer, offset, count );
            args.Completed += new System.EventHandler<SocketAsyncEventArgs>( OnReadStream );

            if ( !m_socket.ReceiveAsync( args ) ) {
                OnReadStream( this, args);
            }

        }
    }

    private void OnReadStream( object s, SocketAsyncEventArgs e )
    {
        if ( e.SocketError != SocketError.Success ) {
            GTDebug.LogError("GTHttpWebRequest::OnReadStream error=" + e.SocketError.ToString());
            e.Dispose();
            Close();
            if (m_callback_error != null) {
                AsyncResult ar = new AsyncResult();
                ar.AsyncState = m_state_stream;
                m_callback_error.Invoke( ar );
            }
            
            return;
        }

        // Zero here means the peer closed the connection.
        m_recieved_stream = e.BytesTransferred;
        e.Dispose();

        if (m_callback_stream != null) {
            AsyncResult ar = new AsyncResult();
            ar.AsyncState = m_state_stream;
            m_callback_stream.Invoke( ar );
        }
    }

    public int EndReadStream()
    {
        m_content_readed += m_recieved_stream;
        // Content-Length is reparsed on every call, and the socket is closed once the running
        // total equals it.
        if ( m_recieved_stream > 0 && m_content_readed == GetResponseContentLength() ) {
            Close();
        }
        return m_recieved_stream;
    }


    public static EndPoint NewDnsEndPoint( string host, int port )
    {
        IPAddress[] addresses = Dns.GetHostAddresses( host );
        // Only the first resolved address is used, and it also sets the socket's address family.
        return new IPEndPoint( addresses[0], port );
    }

    public static NewDnsEndPoint_ DelNewDnsEndPoint = null;

}
