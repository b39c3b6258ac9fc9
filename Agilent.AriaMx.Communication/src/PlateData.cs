using System;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Communication;
using System.Net.Sockets;
using Agilent.AriaMx.ModelNew.Generic;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Configuration;


namespace Agilent.AriaMx.Communication
{
	/// <summary>
	/// Splits one raw fluorescence buffer into a well matrix for each of the four dyes. Each dye's
	/// packet is a command byte, then one little-endian ushort per well (193 bytes for 96 wells).
	/// Example: on 96 wells, dye 2, well 5 is read at offset 1 + 10 + 386 = 397.
	/// </summary>
	public class PlateData : IPlateData
	{
		private const int NumDyes = 4;
		private const int numWells = 96;

		private const int rawDataPacketSize = 193;

		private int CurrNumWells = numWells;

		byte[] buffer = new byte[rawDataPacketSize * NumDyes];

		public PlateData(ref byte[] buf, int TotalWells)
		{
		    int numCols = 0;
		    int numRows = 0;

			CurrNumWells = TotalWells;
			this.buffer = buf;

			wellPacket = new Dictionary<int, FluorescentDataMatrix>();

		    // Exactly 96 wells means an 8 × 12 plate. Any other count is treated as a 16 × 24
		    // plate.
		    if (CurrNumWells == numWells)
		    {

		        numCols = 12;
		        numRows = 8;
		    }
		    else
		    {

		        numCols = 24;
		        numRows = 16;
		    }

			for (int dyeIndex = 0; dyeIndex < NumDyes; dyeIndex++)
			{
			    var matrix = new FluorescentDataMatrix(numRows, numCols);

				//set dye packet sample 
				wellPacket[dyeIndex] = new FluorescentDataMatrix(numRows, numCols);

				for (int well = 0; well < CurrNumWells; well++)
				{

					//Start Index is offset below by 1 to account for the Command Bit that precedes every packet
					ushort wellValue = BitConverter.ToUInt16(buffer, 1 + (well * 2) + ((1 + CurrNumWells * 2) * dyeIndex));

					wellPacket[dyeIndex].SetFlourescentValue(well, wellValue);
				}
			}
		}


		#region  IFluorescentDataPacket
		public IFluorescentDataMatrix GetFluorescentDataPacket(int dyeIndex)
		{
			return wellPacket[dyeIndex];
		}

		public static int RawDataPacketSize
		{
			get { return rawDataPacketSize; }
		}

		#endregion IFluorescentDataPacket

		private Dictionary<int, FluorescentDataMatrix> wellPacket = null;
	}
}
