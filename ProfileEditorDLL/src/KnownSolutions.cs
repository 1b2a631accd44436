/*
 * Holds a static, publicly writable table from solution GUIDs to their display names, filled with
 * two entries.
 */
using System;
using System.Collections.Generic;

namespace ProfileEditorDLL
{
  public class KnownSolutions
  {
    public static Dictionary<Guid, string> Solutions = 
      new Dictionary<Guid, string>() 
      {{ new Guid("0b93a9cb-64b1-43ed-bc33-e5b0b8692694"), "Intel® SSD Pro Series" }, {new Guid("e8c6bb4d-eda0-4859-bc7a-197cf252cf88"), "Intel® Digital Fence"}};
  }
}
