/*
 * One till's inspection result: the till number, whether its deactivation test passed, and a photo
 * file name and thumbnail.
 */
namespace telbevo.Models;

public class BraberaModel
{
    public int      TillNumber                  {   get; set;   }
    public bool     DeactivationTestPassed      {   get; set;   }
    public string   Filename                    {   get; set;   } = string.Empty;
    public string   Thumbnail                   {   get; set;   } = string.Empty;
}
