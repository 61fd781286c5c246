/*
 * Handles the system's download-complete broadcast by looking up the finished download by id. When
 * it succeeded, it re-encodes the downloaded image as a JPEG in the public Downloads folder under
 * the download's title, registers it in the media store, asks the media scanner to index it and
 * shows a short toast. WebEventHandler.SaveImage queues such downloads through DownloadManager.
 */
namespace LanlaLix
{
	using System;
	using System.Text;
	using Android.Widget;
	using Android.Content;
	using Android.OS;
	using Android.Net;
	using Android.App;
	using Android.Graphics;
	using Android.Provider;
	using Java.IO;

	[BroadcastReceiver(Enabled = true, Name = "com.cosplay.la.DownloadCompletedReceiver")]
	[IntentFilter(new string[] { "android.intent.action.DOWNLOAD_COMPLETE" })]
	public class DownloadCompletedReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action == "android.intent.action.DOWNLOAD_COMPLETE")
			{
				// -1 is the fallback when the broadcast carries no download id.
				long downId = intent.GetLongExtra(DownloadManager.ExtraDownloadId, -1);
				DownloadManager.Query query = new DownloadManager.Query();

				DownloadManager dm = (DownloadManager)context.GetSystemService(Context.DownloadService);

				query.SetFilterById(downId);
				var cursor = dm.InvokeQuery(query);
				if (cursor != null)
				{
					// Only a successful download is processed; a pending or failed one, or an
					// empty query result, falls straight through to closing the cursor.
					if (cursor.MoveToFirst() && cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnStatus)) == (int)DownloadStatus.Successful)
					{
						var locationUriString = cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnLocalUri));
						var locationUri = Android.Net.Uri.Parse(locationUriString);

						var title = cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnTitle));

						var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
						// The output file is named after the download's title, so a later download
						// with the same title overwrites it, because FileMode.Create truncates.
						var file = new Java.IO.File(path, title);

						var imageFile = new System.IO.FileStream(file.Path, System.IO.FileMode.Create);
						// The bitmap is decoded from the download's local URI and written at
						// quality 100, so the saved file is a JPEG whatever the source format was.
						var bitmap = MediaStore.Images.Media.GetBitmap(context.ContentResolver, locationUri);
						bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, imageFile);
						imageFile.Close();

						String localUrl = MediaStore.Images.Media.InsertImage(context.ContentResolver, file.Path, title, null);
						Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
						Android.Net.Uri contentUri = Android.Net.Uri.FromFile(file);
						mediaScanIntent.SetData(contentUri);
						context.SendBroadcast(mediaScanIntent);
						Android.Widget.Toast.MakeText(context, "图片已保存到相册", ToastLength.Short).Show();
					}
					cursor.Close();
				}
			}
		}
	}
}
