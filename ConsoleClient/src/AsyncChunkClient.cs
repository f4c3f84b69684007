using System;
using myAsyncUIBusinessLayer;

namespace ConsoleClient
{
	class AsyncChunkClient
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			AsyncChunkClient sv = new AsyncChunkClient();
			sv.Run();
			// Give the app a chance to print its results
			// and clean up.
			Console.ReadLine();
		}

		public void ChunkReceived(IAsyncResult ar)
		{
			// The business object is passed as the state argument to BeginGetNextChunk, so it is
			// recovered here to complete the call that started the request.
			BusinessObjectAsync bo = (BusinessObjectAsync)ar.AsyncState;
			Customer[] customers = bo.EndGetNextChunk(ar);

			foreach (Customer customer in customers)			
				Console.WriteLine(customer.FirstName);					
		}

		public void OnStillWorkingOnRequest(object sender, EventArgs args)
		{
			Console.WriteLine("Still working on request");
		}

		public void Run()
		{
			BusinessObjectAsync bo = new BusinessObjectAsync();
			bo.StillWorkingOnRequest += new EventHandler(OnStillWorkingOnRequest);

			// The call returns before the batch arrives, so "Request Sent" prints first and Main's
			// ReadLine keeps the process alive for the callback.
			bo.BeginGetNextChunk(20, new AsyncCallback(ChunkReceived), bo);

			Console.WriteLine("Request Sent");
		}
	}
}
