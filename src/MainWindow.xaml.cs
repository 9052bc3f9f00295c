/*
 * Searches by brute force for a byte sequence whose 16-bit checksum matches a target typed by the
 * user. StartBtn_Click reads the byte count, a hex value range, the target's low and high bytes,
 * and up to ten fixed position/value pairs, and places the fixed bytes into Data. It then steps
 * FreeData through every combination within the range using ArrayIncre, copies each one into the
 * non-fixed slots, and runs CRC16 over all bytes. It stops at the first match or when the
 * combinations run out. The fields are reset on each click, so results do not carry over between
 * runs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CRC_Data_Hunter
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int DATASIZE_MAX = 100;           // データバイト数最大
        private const int FIXDATA_MAX  =  10;           // 固定データ設定最大

        /// <summary>
        /// Full candidate sequence: fixed bytes stay in place while free slots are overwritten on
        /// each try.
        /// </summary>
        private byte[] Data;        // データ
        /// <summary>
        /// Only the varying bytes, in order of ascending free position; just the first FreeNum
        /// entries are used.
        /// </summary>
        private byte[] FreeData;    // 可変データのみ格納配列
        /// <summary>
        /// Holds 1 at each 0-based position taken by a fixed byte and 0 elsewhere; it also drives
        /// the duplicate check.
        /// </summary>
        private byte[] FixMark;     // 固定データ位置にフラグ配置

        /*  項目                    変数            データ範囲
         *  データバイト数          DataNum         DATASIZE_MAX以下
         *  最小値                  DataRngMin      0x00 - 0xff
         *  最大値                  DataRngMax      DataRngMin - 0xff
         *  固定データ設定           
         *      バイト位置          FixByte         1 - DataNum
         *      データ              FixData         0x00 - 0xff
         *      個数                FixNum          FIXDATA_MAX以下
         *  可変データ              FreeNum         
         *  ＣＲＣ                  CrcLH           0x0000 - 0xffff
         *      Ｌバイト            CrcL            0x00 - 0xff
         *      Ｈバイト            CrcH            0x00 - 0xff
         */

        private short DataNum;          // データバイト数

        private short FixNum;           // 固定データ設定
        private short FreeNum;          // 可変データ

        private byte  DataRngMin;       // 最小値
        private byte  DataRngMax;       // 最大値

        private byte  CrcL;             // ＣＲＣ
        private byte  CrcH;             // ＣＲＣ
        /// <summary>
        /// The target, with CrcH in bits 8-15 and CrcL in bits 0-7, in the same layout that CRC16
        /// returns.
        /// </summary>
        private UInt16 CrcLH;           // ＣＲＣ

        /// <summary>
        /// Positions are 1-based as typed, so every use subtracts 1.
        /// </summary>
        private Int16[] FixByte;        // 固定データ設定配列
        private byte[] FixData;         // 固定データ設定配列

        // 固定データ設定ＧＵＩ配置データ
        private TextBox[] FixByteBox;
        private TextBox[] FixDataBox;

        public MainWindow()
        {
            InitializeComponent();

            // 配列宣言
            Data = new byte[DATASIZE_MAX];
            FreeData = new byte[DATASIZE_MAX];
            FixMark = new byte[DATASIZE_MAX];

            FixByte = new Int16[FIXDATA_MAX];
            FixData = new byte[FIXDATA_MAX];

            FixByteBox = new TextBox[FIXDATA_MAX];
            // Index i maps to the (i+1)-th row of fixed-data boxes; StartBtn_Click reads the rows
            // in this order.
            FixByteBox[0] = Data1ByteTbox;
            FixByteBox[1] = Data2ByteTbox;
            FixByteBox[2] = Data3ByteTbox;
            FixByteBox[3] = Data4ByteTbox;
            FixByteBox[4] = Data5ByteTbox;
            FixByteBox[5] = Data6ByteTbox;
            FixByteBox[6] = Data7ByteTbox;
            FixByteBox[7] = Data8ByteTbox;
            FixByteBox[8] = Data9ByteTbox;
            FixByteBox[9] = Data10ByteTbox;

            FixDataBox = new TextBox[FIXDATA_MAX];
            FixDataBox[0] = Data1DataTbox;
            FixDataBox[1] = Data2DataTbox;
            FixDataBox[2] = Data3DataTbox;
            FixDataBox[3] = Data4DataTbox;
            FixDataBox[4] = Data5DataTbox;
            FixDataBox[5] = Data6DataTbox;
            FixDataBox[6] = Data7DataTbox;
            FixDataBox[7] = Data8DataTbox;
            FixDataBox[8] = Data9DataTbox;
            FixDataBox[9] = Data10DataTbox;

            // 初期値
            DataRangeMinTbox.Text = "0";
            // Default range 0..ff lets every byte value be tried; ClrBtn_Click restores the same
            // defaults.
            DataRangeMaxTbox.Text = "ff";
        }

        //*************************************************************** 
        // Crc16
        //*************************************************************** 
        private UInt16 CRC16(byte cData, UInt16 usBcc)
        {
	        byte	bNewCrc;
	        byte	wTmp;
            byte	wRes;

            // Folds one byte into the running value without a table. The low byte is XORed with
            // the data, and bits 6-7 of wRes collect parities of that byte's bits. The new low
            // byte is built from the old high byte, and the new high byte comes from wRes and
            // wTmp. Example: data 0x00 with 0xffff gives bNewCrc 0xff and wTmp 0x01. wRes becomes
            // 0x40, the low byte becomes 0xff^0x40 = 0xbf, and the high byte 0x40, so the result
            // is 0x40bf.
            wTmp = (byte)(usBcc & 0xffU);
	        bNewCrc   = (byte)(cData ^ wTmp);
	        wTmp = (byte)(bNewCrc ^ (bNewCrc << 1));
	        wRes = (byte)(((wTmp ^ (wTmp << 2) ^ (wTmp << 4) ^ (wTmp << 6)) & 0xc0U));
	        bNewCrc = (byte)(usBcc >> 8);
	        bNewCrc = (byte)((bNewCrc ^ (wTmp << 6)) ^ (wRes >> 7));
	        // The byte cast drops the upper bits before the value is shifted into the high half.
	        usBcc   = (byte)(wRes ^ (wTmp >> 2));
	        usBcc <<= 8;
	        usBcc |= bNewCrc;

	        return usBcc;
        }

        //*************************************************************** 
        // 配列増分初期化
        //*************************************************************** 
        private void ArrayIncreInit(byte[] data, Int16 size, byte min)
        {
            Int16 i;

            // Sets the first size entries to min, the starting point for ArrayIncre.
            for( i=0 ; i<size ; i++ ){
                data[i] = min;
            }
        }

        //*************************************************************** 
        // 配列増分
        //*************************************************************** 
        private bool ArrayIncre(byte[] data, Int16 size, byte min, byte max)
        {
	        int	i;

	        // Counts like an odometer with element 0 as the fastest digit. Any element at max
	        // wraps to min and carries into the next one. Example with min 0, max 1, size 2:
	        // [0,0]→[1,0]→[0,1]→[1,1], then false with the array back at [0,0].
	        for( i=0 ; i<size ; i++ ){
		        if( data[i] < max ){
			        data[i]++;
			        return true;
		        }else{
			        data[i] = min;
                }
	        }

            return false;
        }


        //*************************************************************** 
        // 実行
        //*************************************************************** 
        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
	        Int16 wData;
	        Int16 i;

            // データチェック
            if( !Int16.TryParse(ByteNumTbox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out wData) 
                || (wData < 1) || (wData > DATASIZE_MAX) ){
                ResultTbox.Text = "> 設定エラー：「 データバイト数 」は １～１００の範囲で入力してください。";
                return;
            }
            DataNum = wData;

            // データチェック
            if( !Int16.TryParse(DataRangeMinTbox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wData) 
                || (wData < 0x00) || (wData > 0xff) ){
                ResultTbox.Text = "> 設定エラー：「 可変データ設定 」は、０～ｆｆの範囲で入力してください。";
                return;
            }
            DataRngMin = (byte)wData;

            // データチェック
            if( !Int16.TryParse(DataRangeMaxTbox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wData) 
                || (wData < 0x00) || (wData > 0xff) ){
                ResultTbox.Text = "> 設定エラー：「 可変データ設定 」は、０～ｆｆの範囲で入力してください。";
                return;
            }
            DataRngMax = (byte)wData;

            // An equal min and max is allowed and yields exactly one combination.
            if( DataRngMin > DataRngMax ){
                ResultTbox.Text = "> 設定エラー：「 可変データ設定 」の大小関係に矛盾があります。";
                return;
            }

            // データチェック
            if( !Int16.TryParse(CrcL_Tbox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wData) 
                || (wData < 0x00) || (wData > 0xff) ){
                ResultTbox.Text = "> 設定エラー：「 ＣＲＣ 」は、０～ｆｆの範囲で入力してください。";
                return;
            }
            CrcL = (byte)wData;

            // データチェック
            if( !Int16.TryParse(CrcH_Tbox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wData) 
                || (wData < 0x00) || (wData > 0xff) ){
                ResultTbox.Text = "> 設定エラー：「 ＣＲＣ 」は、０～ｆｆの範囲で入力してください。";
                return;
            }
            CrcH = (byte)wData;

            // 合体
            CrcLH = CrcH;
            CrcLH <<= 8;
            CrcLH |= CrcL;

            // 配列初期化
            Array.Clear(Data, 0, Data.Length);
            Array.Clear(FixMark, 0, FixMark.Length);
            Array.Clear(FixByte, 0, FixByte.Length);
            Array.Clear(FixData, 0, FixData.Length);

            // 固定データ設定
            for( i=0 ; i<FIXDATA_MAX ; i++ ){

                // 固定データ設定が終わったら抜ける
                if( !Int16.TryParse(FixByteBox[i].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out wData) ) {
                    break;
                }

                // データチェック：数値
                if( (wData < 1) || (wData > DataNum) ){
                    ResultTbox.Text = "> 設定エラー：「 固定データ設定 」の「 バイト位置 」は、１～「 データバイト数 」の範囲で入力してください。";
                    return;
                }
                // データチェック：重複
                if( FixMark[wData-1] == 1 ){
                    ResultTbox.Text = "> 設定エラー：「 固定データ設定 」の「 バイト位置 」が重複しています。";
                    return;
                }
                // Stored before the value check; an error below returns anyway.
                FixByte[i] = wData;

                // データチェック：数値
                if( !Int16.TryParse(FixDataBox[i].Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wData) 
                    || (wData < 0x00) || (wData > 0xff) ){
                    ResultTbox.Text = "> 設定エラー：「 固定データ設定 」の「 データ 」は、０～ｆｆの範囲で入力してください。";
                    return;
                }
                FixData[i] = (byte)wData;

                // 固定データ部分に固定データを代入
                Data[FixByte[i]-1]  = FixData[i];
                FixMark[FixByte[i]-1] = 1;

            }

            // 固定ﾃﾞｰﾀｴﾘｱ、可変ﾃﾞｰﾀ数の確定
            FixNum  = i;                        // 固定ﾃﾞｰﾀ数
            FreeNum = (Int16)(DataNum - FixNum);    // 可変ﾃﾞｰﾀ数
            // With every position fixed there is nothing to vary, so the search is refused.
            if( FreeNum < 1 ){
                ResultTbox.Text = "> 設定エラー：データが全て固定データになっているため逆算できません。";
                ResultTbox.Text += "\r\n>「 固定データ設定 」の設定個数を「 データ数 」未満にしてください。";
                return;
            }

            ResultTbox.Text = "> ＣＲＣ逆算開始\r\n";

            Int16 Index;
            // This value is overwritten before use; each candidate is seeded with 0xffff inside
            // the loop.
            UInt16 CrcLHw = 0xffff;

            // 可変ﾃﾞｰﾀを初期化
            ArrayIncreInit(FreeData, FreeNum, DataRngMin);
            do
            {
                // 可変ﾃﾞｰﾀを固定ﾃﾞｰﾀ以外に格納
                Index = 0;
                for( i=0 ; i<DataNum ; i++ ){
                    if( FixMark[i] != 1 ){
                        // FreeData[0] lands in the lowest non-fixed position, so that byte changes
                        // fastest.
                        Data[i] = FreeData[Index];
                        Index++;
                    }
                }

                // ＣＲＣ計算
                CrcLHw = 0xffff;
                for( i=0 ; i<DataNum ; i++ ){
                    CrcLHw = CRC16(Data[i], CrcLHw); 
                }

            }while( ( (CrcLHw != CrcLH) && (ArrayIncre(FreeData, FreeNum, DataRngMin, DataRngMax)) ) );

            // ＣＲＣ成立？
            if( CrcLHw == CrcLH ){
                string sData = "\r\n";

                // 解析成功データ文字列化
                for( i=0 ; i<DataNum ; i++ ){
                    // Prints every byte, fixed ones included, as two uppercase hex digits
                    // separated by spaces.
                    sData += Data[i].ToString("X2");
                    sData += " ";
                }
                ResultTbox.Text += sData;

                ResultTbox.Text += "\r\n\r\n> ＣＲＣ逆算完了\r\n";

            } else {
                ResultTbox.Text += "\r\n> ＣＲＣ逆算失敗\r\n> ご指定のＣＲＣが成立するデータは存在しません。";

            }
        }

        //*************************************************************** 
        // 入力欄クリア
        //*************************************************************** 
        private void ClrBtn_Click(object sender, RoutedEventArgs e)
        {
	        int i;
			
	        // Resets only the inputs to the constructor's defaults; ResultTbox and the fields keep
	        // their contents until the next run.
	        ByteNumTbox.Text = "";
            DataRangeMinTbox.Text = "0";
            DataRangeMaxTbox.Text = "ff";
            CrcL_Tbox.Text = "";
            CrcH_Tbox.Text = "";

	        for( i=0 ; i<FIXDATA_MAX ; i++){
		        FixByteBox[i].Text = "";
                FixDataBox[i].Text = "";
            }
        }
    }
}
