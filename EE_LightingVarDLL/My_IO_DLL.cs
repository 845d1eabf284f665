using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EE_LightingVarDLL;

namespace EE_LigtingVarIO
{
    public class My_IO_DLL
    {
        /// <summary>
        /// Загрузка файла схемы (.bin), сохраненного программой расчета через BinaryFormatter.
        /// </summary>
        public LightingVar LoadConfiguration(string filename)
        {
            using (FileStream stream = File.OpenRead(filename))
                return (LightingVar)new BinaryFormatter().Deserialize(stream);
        }
    }
}
