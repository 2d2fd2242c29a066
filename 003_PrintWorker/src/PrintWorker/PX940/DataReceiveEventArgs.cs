/*
 * Carries a received byte array as event data and hands back the same array reference it was
 * constructed with.
 */
using System;

namespace PrintWorker.PX940 {  
public class DataReceiveEventArgs : EventArgs {
    private  byte[]  data;    
  public DataReceiveEventArgs(byte[]  dataReceived ) {
    data = dataReceived;
  } 
    public  byte[]  Data {
    get { return data; }
  }    
}
}
