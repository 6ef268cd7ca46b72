/*
 * Moves network data between byte arrays and marshaled struct layouts, converts zero-terminated
 * sbyte text buffers to and from strings, and supplies printing, clearing, copying and
 * file-writing helpers. A lazily created singleton owns the one CP936 encoding that Gb2312
 * exposes, and the string helpers go through it unless a code page is passed in. Struct
 * conversions size each type with ObjectSize (Marshal.SizeOf) and copy through a temporary
 * unmanaged block that is freed in a finally block. BytesToStructArray and BytesToIntArray are
 * built on the single BytesToStruct. Most failures are logged and reported as null, false or -1
 * rather than thrown.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using DalnoRa;
using UnityEngine;

namespace Tools
{
    /// <summary>
    /// /网络相关的小道具,专门用来处理下面的问题
    /// 1)处理传过来的消息是结构体时候,转成二进制
    /// 2)连续的二进制转成结构体的时候的工具
    /// 3)处理单个结构体数据过来的消息的时候转成二进制
    /// 4) 二进制输出文件的
    /// </summary>
    public class HNNetToolKit
    {
        /// <summary>
        /// Created on the first read of Instance and then reused for every later call.
        /// </summary>
        private static HNNetToolKit instance;
        /// <summary>
        /// The single encoding object behind Gb2312, and so behind ByteArrayToString and
        /// StringToSbyteArray.
        /// </summary>
        private CP936 cp936;
        public static HNNetToolKit Instance 
        {
			get {
				if (instance == null) {
					instance = new HNNetToolKit ();
				}
				return instance;
			}
        }

        public Encoding Gb2312
        {
            get
            {
                return this.cp936;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private HNNetToolKit()
		{
            cp936 = new CP936();
		}

        public byte[] StructToBytes(object structObj)
        {
            // Sized from the runtime type of the value, so a boxed struct gives its own layout
            // size; a single int gives 4 bytes.
            int len = ObjectSize(structObj.GetType());

            IntPtr intPtr = Marshal.AllocHGlobal(len);
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(structObj, intPtr, false);
                byte[] bytes = new byte[len];
                Marshal.Copy(intPtr, bytes, 0, len);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }

        }

        /// <summary>
        /// 把二进制bytes转成结构体
        /// 保证bytes长度和结构体长度一致
        /// </summary>
        public object BytesToStruct(byte[] bytes, Type strcutType)
        {
            // Reads exactly size bytes starting at index 0. Extra trailing bytes are ignored. If
            // the array is shorter, Marshal.Copy throws, the lengths are logged and null is
            // returned, and the unmanaged block is still freed.
            int size = ObjectSize(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            catch (Exception e)
            {
                string msg = string.Format("bytes Length:{0},strcutType:{1} Struct Size:{2}", bytes.Length, strcutType.ToString(), size);
                HNLogger.Log(msg, "NetToolKit", "BytesToStruct");
                HNLogger.Log(e.Message, null, null);
                return null;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

        }

        public object BytesToStruct(byte[] bytes,int start,Type strcutType)
        {
            // Same as the overload above, but reads the window bytes[start .. start+size) and logs
            // through Unity instead of HNLogger.
            int size = ObjectSize(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, start, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            catch (Exception e)
            {
                string msg = string.Format("bytes Length:{0},strcutType:{1} Struct Size:{2}", bytes.Length, strcutType.ToString(), size);
                UnityEngine.Debug.LogError(msg);
                UnityEngine.Debug.LogError(e.Message);
               
                return null;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

        }

        /// <summary>
        /// 把连续的二进制转成一系列的已知类型的结构体
        /// </summary>
        public List<object> BytesToStructArray(byte[] bytes, Type structType)
        {
            List<object> result = new List<object>();
            // Example: 12 bytes with typeof(int) gives a size of 4, so three elements are read at
            // offsets 0, 4 and 8. 10 bytes leaves a remainder of 2, which is logged and returns
            // null. An empty array passes the check and yields an empty list.
            int structSize = ObjectSize(structType);
            //原始数据长度
            int dataLength = bytes.Length;
            //如果原来的二进制不是整数倍,那么肯定出错了
            if (dataLength % structSize != 0)
            {
                string msg = string.Format("[NetToolKit][BytesToStructArray]byte Array length:{0},struct szie:{1},struct Type:{2}",
                    dataLength, structSize, structType);
                UnityEngine.Debug.LogError(msg);
                return null;
            }
            //在这里要注意,bytes是之间已经排列好了的,
            for (int i = 0; i + structSize <= dataLength; i = i + structSize)
            {
                // Each slice is copied to its own array because BytesToStruct always reads from
                // index 0. If a slice fails to convert, a null entry is added to the list.
                byte[] temp = new byte[structSize];
                Array.Copy(bytes, i, temp, 0, structSize);
                //结构体类型为StructType的一个:
                object ms = BytesToStruct(temp, structType);
                result.Add(ms);
            }

            return result;
        }
        /// <summary>
        /// 判断一个收到的数据
        /// </summary>
        public bool AssertSize(int DataLength, Type strcutType)
        {
            // Only an exact match passes; a longer buffer fails just like a shorter one.
            int structSize = ObjectSize(strcutType);
            if (structSize != DataLength)
            {
                string msg = string.Format("DataLength:{0}, struct size:{1},struct type:{2}",
                    DataLength, structSize, strcutType.ToString());
                HNLogger.Log(msg, "NetToolKit", "AssertSize");
                return false;
            }

            return true;
        }



        /// <summary>
        /// 获取对象的大小
        /// </summary>
        public int ObjectSize(Type objecttype)
        {
            // This is the unmanaged marshaled size, which follows the struct's layout attributes
            // and can differ from the managed size.
            return Marshal.SizeOf(objecttype);
        }
        
        #region 把sbyte和Byte转换
		/// <summary>
		/// sbyte数组转换为byte数组
		/// </summary>
		public byte[] SbyteToByte (sbyte[] sd)
		{
            // The cast keeps the bit pattern, so -1 becomes 255.
            return Array.ConvertAll(sd, item => (byte)item);
		}
		//sbyte到byte的转换 
		//字节数组到字节数组
		/// <summary>
		/// byte数组转换为sbyte数组
		/// </summary>
		public sbyte[] byteToSbyte(byte[] mb){
			// Reverse of SbyteToByte: 200 becomes -56.
			sbyte[] result = new sbyte[mb.Length];
			for(int i=0;i<mb.Length;i++){
				byte v = mb[i];
				result[i] = (sbyte)v;
			}
			return result;
		}
		
		public string SbyteArrayToString(sbyte[] data)
		{
			// Cuts the buffer at the first zero before decoding, so nothing after the terminator
			// reaches the string.
			sbyte[] result = SbyteTrim(data);
			byte[] newData = SbyteToByte(result);
			return ByteArrayToString(newData);
		}
		
		public string ByteArrayToString(byte[] data)
		{
			// Decodes with the CP936 instance rather than the platform default encoding.
			return Gb2312.GetString(data);
		}
		
		/// <summary>
		/// 带参数编码格式的sbyteToString
		/// </summary>
		public string SbyteArrayToString(sbyte[] data,int encode){
			sbyte[] result = SbyteTrim(data);
			byte[] newData = SbyteToByte(result);
			// encode is a code page number, for example 65001 for UTF-8.
			Encoding encoding = Encoding.GetEncoding(encode);
			return encoding.GetString(newData);
		}
		
		
		/// <summary>
		/// 由于字典常常会用到重载的系列函数,比较繁琐,干脆写一个专用的字符串转换
		/// 把0截断的Sbyte数组转成变长的
		/// </summary>
		public sbyte[] SbyteTrim(sbyte[] data)
		{
			// i stops at the first zero, or at data.Length if there is none. Example: {65,66,0,67}
			// gives i=2 and the result {65,66}. A leading zero gives an empty array, and a buffer
			// with no zero is copied whole.
			int i = 0;
			//找的数据末尾
			for (;i<data.Length;i++)
			{
				if (data[i] == 0)
				{
					break;
				}
			}
			sbyte[] result = new sbyte[i];
			//把末尾部分的trime掉
            Array.Copy(data, result, i);
			return result;
		}
		
		public sbyte[] StringToSbyteArray(string str)
		{
			// No terminating zero is appended, so a fixed-size field needs its own padding.
			byte[] mb = Gb2312.GetBytes(str);
			return byteToSbyte(mb);
		}
		#endregion
        /// <summary>
        /// 打印出来) (自己实现的ToString而已)[包含首不含尾]
        /// </summary>
        public string Print<T>(T[] data, int Start, int end)
        {
            // Covers indexes from Start up to but not including end, with a comma after every
            // item, so {1,2} prints as "[1,2,]". For non-nullable value types the null check never
            // matches.
            StringBuilder result = new StringBuilder("[");
            for (int i = Start; i < end; i++)
            {
                T o = data[i];
                if (o == null)
                {
                    result.Append("null").Append(",");
                    continue;
                }
                result.Append(o.ToString()).Append(",");
            }
            result.Append("]");

            return result.ToString();
        }

        public string Print<T>(T[] data)
        {
            return this.Print(data, 0, data.Length);
        }

        public string Print<T>(List<T> data)
        {
            // The list is first copied to an array so the array overload can do the printing.
            return this.Print(data.ToArray());
        }

        public string Print<T>(T[,] data)
        {
            // Each row is printed in brackets, row by row: {{1,2},{3,4}} prints as
            // "{[1,2,],[3,4,],},".
            StringBuilder result = new StringBuilder();
            result.Append("{");
            int row = data.GetLength(0);
            int col = data.GetLength(1);
            for (int i = 0; i < row; i++)
            {
                result.Append("[");
                for (int j = 0; j < col; j++)
                {
                    T o = data[i, j];
                    result.Append(o == null ? "null" : o.ToString());
                    result.Append(",");
                }
                result.Append("],");
            }
            result.Append("},");
            return result.ToString();

        }
        public string Print<K, V>(Dictionary<K, V> dic)
        {
            StringBuilder result = new StringBuilder();
            result.Append("{");
            foreach (var pair in dic)
            {
                // Each KeyValuePair prints as "[key, value]", with no separator between pairs.
                result.Append(pair.ToString());
            }
            result.Append("},");

            return result.ToString();
        }

        /// <summary>
        /// 把每四个字节转换为一个整型
        /// </summary>
        public List<int> BytesToIntArray(byte[] data)
        {
            List<int> result = new List<int>();
            // Values come out in host byte order through marshaling, unlike BytesToInt, which
            // reads big-endian. A length that is not a multiple of 4 gives null.
            List<object> bytesArray = BytesToStructArray(data, typeof(int));
            if (bytesArray == null) return null;
            for (int i = 0; i < bytesArray.Count; i++)
            {
                int d = (int)bytesArray[i];
                result.Add(d);
            }
            return result;
        }

        public int BytesToInt(byte[] data)
        {
            // Any other length logs and returns -1.
            if (data.Length != 4)
            {
                string msg = string.Format("data.Length !=4-->data.Length:{0}", data.Length);
                HNLogger.ErrorInfo(msg, "NetToolKit", "BytesToIntArray");
                return -1;
            }
            // The bytes are read as big-endian, from a copy, so the caller's array is left as it
            // was.
            data = (byte[])data.Clone();
            // Example: {0,0,1,2} is reversed on a little-endian host to {2,1,0,0}, and ToInt32
            // then gives 258.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(data);     // 如果是小端系统,则反转成大端系统
            return BitConverter.ToInt32(data, 0);
        }

        public bool IsInteger(string strIn)
        {
            bool bRet = true;

            // Null and empty strings are rejected. Signs are not accepted, so "-5" is false.
            // char.IsNumber also accepts Unicode numeric characters other than 0-9, and no range
            // check is made, so very long digit strings still pass.
            if (string.IsNullOrEmpty(strIn))
            {
                bRet = false;
            }
            else
            {
                foreach (char c in strIn)
                {
                    if (char.IsNumber(c))
                    {
                        continue;
                    }
                    else
                    {
                        bRet = false;
                        break;
                    }
                }
            }
            return bRet;
        }
        //清空数据
        public void memset<T>(T[] buff)
        {
            // Sets every element to default(T), that is zero or null.
            Array.Clear(buff, 0, buff.Length);
        }

        //清空数据
        public void memset<T>(T[,] buff)
        {
            // Length on a 2D array counts all elements, so the whole grid is cleared.
            Array.Clear(buff, 0, buff.Length);
        }

        //相当于memCpy 字节复制
        public void memcpy<T>(T[] targetBuff, T[] sourceBuff)
        {
            // Copies into the start of targetBuff only when it can hold all of the source;
            // otherwise nothing is copied and nothing is reported.
            if (targetBuff.Length >= sourceBuff.Length)
            {
                Array.Copy(sourceBuff, targetBuff, sourceBuff.Length);
            }
        }

        //相当于memCpy 字节复制
        public void memcpy<T>(T[,] targetBuff, T[,] sourceBuff)
        {
            // The total element counts must match. Array.Copy then copies in row-major order, so
            // the two arrays can have different shapes.
            if (targetBuff.Length == sourceBuff.Length)
            {
                Array.Copy(sourceBuff, targetBuff, sourceBuff.Length);
            }
            else
            {
                string msg = string.Format("targetBuff.Length:{0} == sourceBuff.Length:{1}", targetBuff.Length, sourceBuff.Length);
                Debug.LogError(msg);
            }
        }

        public string SliptString(string msg)
        {
            StringBuilder result = new StringBuilder();
            // '@' marks a line break. AppendLine adds a newline after every piece, the last one
            // included, so "a@b" becomes "a", newline, "b", newline.
            char[] newline = { '@' };
            string[] lines = msg.Split(newline);
            for (int i = 0; i < lines.Length; i++)
            {
                result.AppendLine(lines[i]);
            }

            return result.ToString();
        }

        /// <summary>
        /// 创建二进制文件
        /// </summary>
        public void CreateFile(string path, string name, byte[] info, int length)
        {
            //文件流信息
            Stream sw;
            // The path and name are joined with a literal "//".
            FileInfo t = new FileInfo(path + "//" + name);
            // An existing file is left untouched and nothing is written to it; otherwise the first
            // length bytes of info are written to a new file.
            if (!t.Exists)
            {
                //如果此文件不存在则创建
                sw = t.Create();
            }
            else
            {
                return;
            }
            //写入信息
            sw.Write(info, 0, length);
            //关闭流
            sw.Close();
            //销毁流
            sw.Dispose();
        }


        /// <summary>
        /// Does nothing; the singleton field keeps its instance.
        /// </summary>
        public void DestroySelf()
        {
        }
    }
}
