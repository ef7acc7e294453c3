/*
 * Code-behind that turns a chosen BMP or JPG into a 128×100 black-and-white logo for the device's
 * welder owner. The picked file is kept as the source bitmap. GenerateBlackWhiteLogo scales it
 * onto a white canvas, applies contrast and a threshold, and converts the result to a WPF
 * BlackWhite bitmap that is assigned to WelderOwner.Logo. The threshold buttons move the cut-off
 * and regenerate the logo from the same source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using PixelFormatsConverter;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using Panel = System.Windows.Controls.Panel;

namespace LanvaVo.View.Parameters
{
	public partial class WelderOwnerLogo : UserControl
	{
		private IDevice _device;
		
		private Bitmap _sourceBitmap;
        /// <summary>
        /// Cut-off passed to SetThreshold, kept between 0 and 1 in steps of 0.1.
        /// </summary>
        private float _threshold = 0.7f;

		public WelderOwnerLogo()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
        }

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var device = DataContext as IDevice;
			if (device != null)
			{
				_device = device;
			}
		}

		private void SelectLogoImage_Click(object sender, RoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
            {
                Filter = @"All images|*.bmp;*.jpg|BMP|*.bmp|JPG|*.jpg",
            };

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				_sourceBitmap = new Bitmap(openFileDialog.FileName);
				_device.WelderOwner.Logo = GenerateBlackWhiteLogo();
			}
		}

		private System.Windows.Media.Imaging.BitmapSource GenerateBlackWhiteLogo()
		{
			const int bitmapWidth = 128;
			const int bitmapHeight = 100;

			// Fits the source inside 128×100 while keeping its aspect ratio. For example, 640×200
			// gives min(0.2, 0.5) = 0.2, so the image is drawn at 128×40 starting at y = 30.
			double factor = Math.Min((double) bitmapWidth / _sourceBitmap.Width, (double) bitmapHeight / _sourceBitmap.Height);

			var newBitmap = new Bitmap(bitmapWidth, bitmapHeight);

			var newWidth = (int)(_sourceBitmap.Width * factor);
			var newHeight = (int)(_sourceBitmap.Height * factor);

		    float contrast = 1.5f;
		    
			// Each output colour channel becomes 1.5·(R+G+B) − 1 and alpha is unchanged, so the
			// image turns gray before the threshold. At 0.7, a pixel ends up white only if R+G+B
			// exceeds about 1.13.
			var colorMatrix = new float[][]{
				new float[] {contrast, contrast, contrast, 0, 0},
				new float[] {contrast, contrast, contrast, 0, 0},
				new float[] {contrast, contrast, contrast, 0, 0},
				new float[] {0, 0, 0, 1, 0},
				new float[] {-1, -1, -1, 0, 1}
			}; 

			var imageAttributes = new ImageAttributes();
			imageAttributes.SetColorMatrix(new ColorMatrix(colorMatrix));
			imageAttributes.SetThreshold(_threshold);

			// White fill, so the margins left by the aspect-ratio fit stay white.
			var brush = new SolidBrush(Color.FromArgb(0xff, 0xff, 0xff));
			
			var graphics = Graphics.FromImage(newBitmap);
			graphics.FillRectangle(brush, 0, 0, bitmapWidth, bitmapHeight);
			graphics.DrawImage(_sourceBitmap, 
				new Rectangle((bitmapWidth - newWidth) / 2, (bitmapHeight - newHeight) / 2, 
				newWidth, newHeight),
				0, 0, 
				_sourceBitmap.Width, _sourceBitmap.Height, GraphicsUnit.Pixel, imageAttributes);

			// The locked pixels are read into the new BitmapSource before UnlockBits releases
			// them.
			BitmapData source = newBitmap.LockBits(
				new Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
				ImageLockMode.ReadOnly, newBitmap.PixelFormat);
			
			var blackWhiteImage = new System.Windows.Media.Imaging.FormatConvertedBitmap(
				System.Windows.Media.Imaging.BitmapSource.Create(newBitmap.Width, newBitmap.Height,
					newBitmap.HorizontalResolution, newBitmap.VerticalResolution,
					newBitmap.PixelFormat.Convert(), null,
					source.Scan0,
					source.Stride * source.Height, source.Stride),
				System.Windows.Media.PixelFormats.BlackWhite, null, 0);
			
			newBitmap.UnlockBits(source);
			return blackWhiteImage;
		}
		
		private void DecreaseThreshold_Click(object sender, RoutedEventArgs e)
		{
			// A lower threshold lets darker pixels turn white; the logo is rebuilt only after an
			// image has been chosen.
			_threshold = Math.Max(_threshold - 0.1f, 0f);
			if (_sourceBitmap != null)
			{
				_device.WelderOwner.Logo = GenerateBlackWhiteLogo();
			}
		}

		private void IncreaseThreshold_Click(object sender, RoutedEventArgs e)
		{
			_threshold = Math.Min(_threshold + 0.1f, 1f);
			if (_sourceBitmap != null)
			{
				_device.WelderOwner.Logo = GenerateBlackWhiteLogo();
			}
		}
	}
}
