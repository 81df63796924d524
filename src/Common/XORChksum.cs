using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Torbetor.Common
{
    public class XORChksum : HashAlgorithm
    {
        private uint xorValue = 0xffff;  //异或校验初始值

        public XORChksum()
        {
            this.HashSizeValue = 0x08;  //hash大小
            xorValue = 0xffff;  //异或校验初始值
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // The XOR carries over between calls until Initialize; the 0xffff start value only marks
            // that nothing was hashed yet and is not mixed in. Example: bytes 12 34 give 0x26.
            uint v = xorValue == 0xffff ? 0 : xorValue;
            for (int j = ibStart; j < cbSize + ibStart; ++j)
            {
                v = v ^ array[j];  //异或校验
            }
            this.xorValue = v;  //hash值
        }

        protected override byte[] HashFinal()
        {
            // BitConverter writes 4 bytes in host order, so 0x26 becomes 26 00 00 00 on
            // little-endian machines.
            this.HashValue = BitConverter.GetBytes(xorValue);  //大小4字节
            return this.HashValue;
        }

        public override void Initialize()
        {
            xorValue = 0xffff;
        }

        public static byte[] ComputerChkSum(byte[] array, int ibStart, int cbSize)
        {
            using ( XORChksum hashCal = new XORChksum())
            {
                // Calls HashCore and HashFinal directly rather than through ComputeHash, then
                // copies the 4 bytes into a new array.
                hashCal.HashCore(array, ibStart, cbSize);
                byte[] buf = new byte[4];
                hashCal.HashFinal().CopyTo(buf,0);
                return buf;
            }

        }
    }
}
