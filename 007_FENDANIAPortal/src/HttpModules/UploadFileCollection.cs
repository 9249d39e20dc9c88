using System.Collections.Generic;

namespace FENDANIA.Portal.HttpModules
{
    /// <summary>
    /// 上传文件的泛型集合
    /// </summary>
    public class UploadFileCollection : List<UploadFile>
    {
    }
}
