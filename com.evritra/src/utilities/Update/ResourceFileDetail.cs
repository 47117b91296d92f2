/*
 * Marks resource files as serializable update entries, handing filename and checksum unchanged to
 * UpdateDetail.
 */
using System;

namespace com.evritra.utilities.Update
{
  [Serializable]
  public class ResourceFileDetail : UpdateDetail
  {
    public ResourceFileDetail()
      : base()
    {

    }

    public ResourceFileDetail( string filename, string checksum ) : base( filename, checksum )
    {

    }
  }
}
