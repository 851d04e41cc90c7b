/*
 * Serves the Measurement page's comparison reference: it fetches visualization images rendered
 * from reference sensor data, and it exposes comparison statistics for the left and right side
 * along with their differences from the current values. Image requests run in two directions. The
 * public ...FromReference methods send sensor values through VisuPressApp's ProxySend calls and
 * turn the returned ImgDataContainer results into BitmapSources. The private methods render images
 * locally with this page's own visualization methods and pack them into containers. Statistics
 * live in two-slot arrays, where slot 0 is left and slot 1 is right; setters store a value and
 * raise change notifications for the properties derived from it.
 */
namespace VisuPress.PlantaPress
{
	using global::Helpers;
	using Microsoft.Win32;
	using System;
	using System.Linq;
	using System.Resources;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
	using Talmevio.AppConstructionKit.AppControls;
	using VisuPress;
	using VisuPress.Extensions;
	using VisuPressPlugins;

	// This Class reflects the "main window" as we know it from previous versions (e.g. EvaPress), BUT it does not force you to do so, plugins (e.g. "Prop_BA_Brake") may be completely different!!!
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{

		#region ISupportDataVisualiazationPlugin / ISupportDataVisualiazation2Plugin - Interface

		/// <summary>
		/// Turns transport containers back into WPF images while keeping the array length and
		/// positions. A null input array yields null rather than an empty array. A null entry stays
		/// null in its slot, so [c0, null, c2] becomes [b0, null, b2], and callers can still match
		/// images to positions.
		/// </summary>
		private BitmapSource[] ImgContainers2BitmapSources( ImgDataContainer[] arrImgDataContainers )
		{
			BitmapSource[] arrImages = null;
			if (arrImgDataContainers != null)
			{
				// Every slot starts as null, so the loop below only needs to fill the slots whose
				// container exists.
				arrImages = ArrayHelper.CreateAndInitArray<BitmapSource>( arrImgDataContainers.Length, null );
				for (int i = 0; i < arrImgDataContainers.Length; i++)
				{
					if (arrImgDataContainers[i] != null)
					{
						arrImages[i] = arrImgDataContainers[i].AsBitmapSource();
					}
				}
			}
			return arrImages;
		}

		/// <summary>
		/// Renders the images on this page rather than asking the proxy, passing null as the
		/// sender. The resulting BitmapSources are packed into ImgDataContainer form by
		/// BitmapSources2ImgContainers, which is the inverse of ImgContainers2BitmapSources above.
		/// </summary>
		private async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin( float[][] sensorValues, bool withMaxMarker )
		{
			BitmapSource[] arrImages = await this.GetVisualizationImages( null, sensorValues, withMaxMarker );
			return this.BitmapSources2ImgContainers( arrImages );
		}

		/// <summary>
		/// The sender argument is not used. The request is forwarded as is through VisuPressApp,
		/// and the containers that come back are converted locally.
		/// </summary>
		public async Task<BitmapSource[]> GetVisualizationImagesFromReference( IVisuPressPlugin sender, float[][] sensorValues, bool withMaxMarker = false )
		{
			// The proxy result may be null. ImgContainers2BitmapSources passes that through as a
			// null image array instead of failing.
			ImgDataContainer[] arrImgDataContainers = await this.VisuPressApp.ProxySend_GetVisualizationImagesFromReference( sensorValues, withMaxMarker );
			BitmapSource[] arrImages = this.ImgContainers2BitmapSources( arrImgDataContainers );
			return arrImages;
		}


		/// <summary>
		/// Same local render-and-pack pattern as the plain image request, but the reference markers
		/// are handed to GetVisualizationImagesWithReferenceMarker so they are drawn into each
		/// image.
		/// </summary>
		private async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin( float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers )
		{
			BitmapSource[] arrImages = await this.GetVisualizationImagesWithReferenceMarker( null, sensorValues, referenceMarkers );
			return this.BitmapSources2ImgContainers( arrImages );
		}

		/// <summary>
		/// Sends the sensor values together with the reference markers through the proxy and
		/// converts the returned containers one by one, keeping nulls in place.
		/// </summary>
		public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference( IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers )
		{
			ImgDataContainer[] arrImgDataContainers = await this.VisuPressApp.ProxySend_GetVisualizationImagesWithReferenceMarkerFromReference( sensorValues, referenceMarkers );
			BitmapSource[] arrImages = this.ImgContainers2BitmapSources( arrImgDataContainers );
			return arrImages;
		}


		/// <summary>
		/// Local renderer for the masspoint history images. useTaredValues is passed straight
		/// through and decides which values the history images are drawn from.
		/// </summary>
		private async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin( float[][] sensorValues, bool useTaredValues )
		{
			BitmapSource[] arrImages = await this.GetVisualizationImagesWithMasspointHistory( null, sensorValues, useTaredValues );
			return this.BitmapSources2ImgContainers( arrImages );
		}

		/// <summary>
		/// Proxy counterpart of the masspoint history renderer. It returns one BitmapSource per
		/// returned container, in the same order.
		/// </summary>
		public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference( IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues )
		{
			ImgDataContainer[] arrImgDataContainers = await this.VisuPressApp.ProxySend_GetVisualizationImagesWithMasspointHistoryFromReference( sensorValues, useTaredValues );
			BitmapSource[] arrImages = this.ImgContainers2BitmapSources( arrImgDataContainers );
			return arrImages;
		}


		/// <summary>
		/// The COP request yields one image, not an array, so it is wrapped in a single
		/// ImgDataContainer directly instead of going through BitmapSources2ImgContainers.
		/// </summary>
		private async Task<ImgDataContainer> VisuPressApp_NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin( float[][] sensorValues, bool useTaredValues )
		{
			BitmapSource bitmapCopImage = await this.GetVisualizationCopImage( null, sensorValues, useTaredValues );
			return new ImgDataContainer( bitmapCopImage );
		}

		/// <summary>
		/// Receives a single container from the proxy and converts it with AsBitmapSource. There is
		/// no array conversion step, unlike the multi-image requests.
		/// </summary>
		public async Task<BitmapSource> GetVisualizationCopImageFromReference( IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues )
		{
			var visualImageContainer = await this.VisuPressApp.ProxySend_GetVisualizationCopImageFromReference( sensorValues, useTaredValues );
			return visualImageContainer.AsBitmapSource();
		}

		/// <summary>
		/// Builds the scale image locally from the requested pixel size and label count, then wraps
		/// it for transport.
		/// </summary>
		private async Task<ImgDataContainer> VisuPressApp_NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin( uint width, uint height, uint labelCount )
		{
			BitmapSource bitmapScaleImage = await this.GetVisualizationScaleImage( null, width, height, labelCount );
			return new ImgDataContainer( bitmapScaleImage );
		}

		/// <summary>
		/// The default of 4 labels applies only when the caller omits labelCount. Whatever value is
		/// set is forwarded unchanged to the proxy, along with width and height.
		/// </summary>
		public async Task<BitmapSource> GetVisualizationScaleImageFromReference( IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4 )
		{
			var visualImageContainer = await this.VisuPressApp.ProxySend_GetVisualizationScaleImageFromReference( width, height, labelCount );
			return visualImageContainer.AsBitmapSource();
		}

		/// <summary>
		/// The border request takes no sensor data, so the local renderer is called with only a
		/// null sender and the image array is packed as is.
		/// </summary>
		private async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin()
		{
			BitmapSource[] arrImages = await this.GetVisualizationBorderImage( null );
			return this.BitmapSources2ImgContainers( arrImages );
		}

		/// <summary>
		/// Fetches the border images through the proxy and maps them back to BitmapSources, with a
		/// null result staying null.
		/// </summary>
		public async Task<BitmapSource[]> GetVisualizationBorderImageFromReference( IVisuPressPlugin sender )
		{
			var arrImgDataContainers = await this.VisuPressApp.ProxySend_GetVisualizationBorderImageFromReference();
			BitmapSource[] arrImages = this.ImgContainers2BitmapSources( arrImgDataContainers );
			return arrImages;
		}

		#endregion ISupportDataVisualiazationPlugin / ISupportDataVisualiazation2Plugin - Interface

		#region ISupportGeneralStatisticDataPlugin / ISupportGeneralStatisticData2Plugin - Interface
		/// <summary>
		/// Comparison value for the left side, stored in slot 0 of m_ComparisionCurrentAvgPressure.
		/// It is shown only while the left side is visible; otherwise bindings read 0 even though
		/// the stored value is kept.
		/// </summary>
		public float LeftComparisionCurrentAvgPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentAvgPressure[ 0 ] );

				return 0;
			}
			set
			{
				// The store happens whatever the visibility, so the value reappears once
				// ShowLeftValues turns true. The difference property is notified too, because its
				// text is computed from this value and would otherwise stay stale in the UI.
				this.m_ComparisionCurrentAvgPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentAvgPressure" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentAvgPressureDiff" );
			}
		}

		/// <summary>
		/// Text shown next to the left comparison average. It is either the signed absolute
		/// difference, current minus comparison, or a percent difference when
		/// ShowDifferencePercentStatisticValues is set. For example, current 12.5 and comparison
		/// 10.0 give a difference of 2.5 passed to ToSignedString(1). A hidden side yields "0"
		/// without a percent sign.
		/// </summary>
		public string LeftComparisionCurrentAvgPressureDiff
		{
			get
			{
				if (this.ShowLeftValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return LeftComparisionCurrentAvgPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.LeftCurrentAvgPressure - this.LeftComparisionCurrentAvgPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		/// <summary>
		/// Numeric percent difference used by the diff text. The comparison value is passed to
		/// MathExtension.PercDiff first and the current value second, and that order must be kept
		/// for the sign to match the absolute difference.
		/// </summary>
		public double LeftComparisionCurrentAvgPressureDiffPerc
		{
			get
			{
				if (this.ShowLeftValues)
					return ( MathExtension.PercDiff( LeftComparisionCurrentAvgPressure, LeftCurrentAvgPressure ) );

				return 0;
			}
		}

		/// <summary>
		/// Right-side mirror of the left average, using slot 1 and ShowRightValues in the same way.
		/// </summary>
		public float RightComparisionCurrentAvgPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentAvgPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentAvgPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentAvgPressure" );
				this.NotifyPropertyChanged( "RightComparisionCurrentAvgPressureDiff" );
			}
		}

		/// <summary>
		/// Same two display modes as the left text: absolute current minus comparison, or percent
		/// via RightComparisionCurrentAvgPressureDiffPerc. A hidden right side gives "0".
		/// </summary>
		public string RightComparisionCurrentAvgPressureDiff
		{
			get
			{
				if (this.ShowRightValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return RightComparisionCurrentAvgPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.RightCurrentAvgPressure - this.RightComparisionCurrentAvgPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double RightComparisionCurrentAvgPressureDiffPerc
		{
			get
			{
				if (this.ShowRightValues)
					return ( MathExtension.PercDiff( this.RightComparisionCurrentAvgPressure, this.RightCurrentAvgPressure ) );

				return 0;
			}
		}


		/// <summary>
		/// Left comparison total, stored in slot 0. The setter notifies the percent and
		/// percent-difference properties because both divide by this total.
		/// </summary>
		public double LeftComparisionCurrentTtlPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentTtlPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentTtlPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlPressure" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlPressurePercent" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlPressurePercentDiff" );
			}
		}

		/// <summary>
		/// Front part of the left comparison total. Its percent is taken relative to
		/// LeftComparisionCurrentTtlPressure, so both values must come from the same record for the
		/// share to make sense.
		/// </summary>
		public double LeftComparisionCurrentTtlFrontPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentTtlFrontPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentTtlFrontPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlFrontPressure" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlFrontPressurePercent" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlFrontPressurePercentDiff" );
			}
		}

		/// <summary>
		/// Back part of the left comparison total, handled like the front part with its own array
		/// and notifications.
		/// </summary>
		public double LeftComparisionCurrentTtlBackPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentTtlBackPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentTtlBackPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlBackPressure" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlBackPressurePercent" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentTtlBackPressurePercentDiff" );
			}
		}


		/// <summary>
		/// Right comparison total in slot 1. RightComparisionCurrentTtlPressurePercent also reads
		/// the left total, and this setter notifies only the right-side percent properties.
		/// </summary>
		public double RightComparisionCurrentTtlPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentTtlPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentTtlPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlPressure" );
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlPressurePercent" );
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlPressurePercentDiff" );
			}
		}

		/// <summary>
		/// Front part of the right comparison total. Its percent is taken relative to
		/// RightComparisionCurrentTtlPressure.
		/// </summary>
		public double RightComparisionCurrentTtlFrontPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentTtlFrontPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentTtlFrontPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlFrontPressure" );
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlFrontPressurePercent" );
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlFrontPressurePercentDiff" );
			}
		}

		/// <summary>
		/// Back part of the right comparison total, notified like the front part.
		/// </summary>
		public double RightComparisionCurrentTtlBackPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentTtlBackPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentTtlBackPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlBackPressure" );
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlBackPressurePercent" );
				this.NotifyPropertyChanged( "RightComparisionCurrentTtlBackPressurePercentDiff" );
			}
		}


		/// <summary>
		/// Left share of the combined left and right comparison totals, in percent. For example,
		/// left 30 and right 70 give 100 * 30 / 100 = 30. A combined total of zero or less returns
		/// 0 instead of dividing.
		/// </summary>
		public double LeftComparisionCurrentTtlPressurePercent
		{
			get
			{
				if (this.ShowLeftValues)
				{
					// Sums the two totals through their getters, so a hidden right side counts as
					// 0. If only the left side is shown, its share is therefore 100 whenever its
					// total is positive.
					double dSumPressures = this.LeftComparisionCurrentTtlPressure + this.RightComparisionCurrentTtlPressure;
					if (dSumPressures > 0)
						return 100.0 * this.LeftComparisionCurrentTtlPressure / dSumPressures;
				}

				return 0;
			}
		}

		/// <summary>
		/// Percent-point difference between the current left share and the comparison left share.
		/// For example, 52.0 current against 48.5 comparison gives 3.5 passed to ToSignedString(1)
		/// with "%" appended. A hidden side shows "0%".
		/// </summary>
		public string LeftComparisionCurrentTtlPressurePercentDiff
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.LeftCurrentTtlPressurePercent - this.LeftComparisionCurrentTtlPressurePercent ).ToSignedString( 1 ) + "%";

				return "0%";
			}
		}

		/// <summary>
		/// Front share of the left comparison total, not of both sides. For example, front 40
		/// against a left total of 100 gives 40.
		/// </summary>
		public double LeftComparisionCurrentTtlFrontPressurePercent
		{
			get
			{
				if (this.ShowLeftValues)
				{
					// Only the left total is the divisor here. A total of zero or less returns 0
					// rather than dividing by zero.
					double dSumPressures = this.LeftComparisionCurrentTtlPressure;
					if (dSumPressures > 0)
						return 100.0 * this.LeftComparisionCurrentTtlFrontPressure / dSumPressures;
				}

				return 0;
			}
		}

		/// <summary>
		/// Current left front share minus the comparison left front share, formatted as signed
		/// percent points.
		/// </summary>
		public string LeftComparisionCurrentTtlFrontPressurePercentDiff
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.LeftCurrentTtlFrontPressurePercent - this.LeftComparisionCurrentTtlFrontPressurePercent ).ToSignedString( 1 ) + "%";

				return "0%";
			}
		}

		/// <summary>
		/// Back share of the left comparison total, computed like the front share. Front and back
		/// shares need not add up to 100 unless the parts add up to the total.
		/// </summary>
		public double LeftComparisionCurrentTtlBackPressurePercent
		{
			get
			{
				if (this.ShowLeftValues)
				{
					double dSumPressures = this.LeftComparisionCurrentTtlPressure;
					if (dSumPressures > 0)
						return 100.0 * this.LeftComparisionCurrentTtlBackPressure / dSumPressures;
				}

				return 0;
			}
		}

		/// <summary>
		/// Current left back share minus the comparison back share, shown as signed percent points,
		/// or "0%" when hidden.
		/// </summary>
		public string LeftComparisionCurrentTtlBackPressurePercentDiff
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.LeftCurrentTtlBackPressurePercent - this.LeftComparisionCurrentTtlBackPressurePercent ).ToSignedString( 1 ) + "%";

				return "0%";
			}
		}


		/// <summary>
		/// Right share of the combined comparison totals. With left 30 and right 70 this gives 70.
		/// </summary>
		public double RightComparisionCurrentTtlPressurePercent
		{
			get
			{
				if (this.ShowRightValues)
				{
					// The left total is read through its getter, which returns 0 while the left
					// side is hidden. The right share is then 100 for any positive right total.
					double dSumPressures = this.LeftComparisionCurrentTtlPressure + this.RightComparisionCurrentTtlPressure;
					if (dSumPressures > 0)
						return 100.0 * this.RightComparisionCurrentTtlPressure / dSumPressures;
				}

				return 0;
			}
		}

		/// <summary>
		/// Percent-point gap between the current right share and the comparison right share. It is
		/// always shown with a "%" suffix because the operands are already percentages.
		/// </summary>
		public string RightComparisionCurrentTtlPressurePercentDiff
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.RightCurrentTtlPressurePercent - this.RightComparisionCurrentTtlPressurePercent ).ToSignedString( 1 ) + "%";

				return "0%";
			}
		}

		/// <summary>
		/// Front share of the right comparison total, divided by the right total only. Zero or a
		/// negative total returns 0.
		/// </summary>
		public double RightComparisionCurrentTtlFrontPressurePercent
		{
			get
			{
				if (this.ShowRightValues)
				{
					double dSumPressures = this.RightComparisionCurrentTtlPressure;
					if (dSumPressures > 0)
						return 100.0 * this.RightComparisionCurrentTtlFrontPressure / dSumPressures;
				}

				return 0;
			}
		}

		/// <summary>
		/// Current right front share minus the comparison front share, as signed percent points.
		/// </summary>
		public string RightComparisionCurrentTtlFrontPressurePercentDiff
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.RightCurrentTtlFrontPressurePercent - this.RightComparisionCurrentTtlFrontPressurePercent ).ToSignedString( 1 ) + "%";

				return "0%";
			}
		}

		/// <summary>
		/// Back share of the right comparison total, guarded against a non-positive divisor like
		/// the front share.
		/// </summary>
		public double RightComparisionCurrentTtlBackPressurePercent
		{
			get
			{
				if (this.ShowRightValues)
				{
					double dSumPressures = this.RightComparisionCurrentTtlPressure;
					if (dSumPressures > 0)
						return 100.0 * this.RightComparisionCurrentTtlBackPressure / dSumPressures;
				}

				return 0;
			}
		}

		/// <summary>
		/// Current right back share minus the comparison back share, or "0%" when the right side is
		/// hidden.
		/// </summary>
		public string RightComparisionCurrentTtlBackPressurePercentDiff
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.RightCurrentTtlBackPressurePercent - this.RightComparisionCurrentTtlBackPressurePercent ).ToSignedString( 1 ) + "%";

				return "0%";
			}
		}


		/// <summary>
		/// Integer area value for the left comparison, slot 0 of
		/// m_ComparisionCurrentAvgPressureArea. It is 0 while the left side is hidden.
		/// </summary>
		public int LeftComparisionCurrentAvgPressureArea
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentAvgPressureArea[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentAvgPressureArea[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentAvgPressureArea" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentAvgPressureAreaDiff" );
			}
		}

		/// <summary>
		/// Integer difference, current minus comparison, followed by "%". The left side formats it
		/// with plain ToString, so 5 - 3 gives "2%" with no leading plus sign. There is no
		/// percent-difference mode for this value.
		/// </summary>
		public string LeftComparisionCurrentAvgPressureAreaDiff
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.LeftCurrentAvgPressureArea - this.LeftComparisionCurrentAvgPressureArea ).ToString() + "%";

				return "0%";
			}
		}


		/// <summary>
		/// Right-side integer area value in slot 1, with the same visibility gating as the left
		/// side.
		/// </summary>
		public int RightComparisionCurrentAvgPressureArea
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentAvgPressureArea[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentAvgPressureArea[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentAvgPressureArea" );
				this.NotifyPropertyChanged( "RightComparisionCurrentAvgPressureAreaDiff" );
			}
		}

		/// <summary>
		/// The right side formats the integer difference with ToSignedString(0), unlike the left
		/// side's plain ToString. For example, 5 - 3 is passed as 2 to ToSignedString(0), and "%"
		/// is appended.
		/// </summary>
		public string RightComparisionCurrentAvgPressureAreaDiff
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.RightCurrentAvgPressureArea - this.RightComparisionCurrentAvgPressureArea ).ToSignedString( 0 ) + "%";

				return "0%";
			}
		}


		/// <summary>
		/// Left comparison area in square centimetres, kept separately from the integer area in
		/// m_ComparisionCurrentAvgPressureAreaCM2.
		/// </summary>
		public double LeftComparisionCurrentAvgPressureAreaCM2
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentAvgPressureAreaCM2[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentAvgPressureAreaCM2[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentAvgPressureAreaCM2" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentAvgPressureAreaCM2Diff" );
			}
		}

		/// <summary>
		/// Either the signed absolute area difference with one decimal requested, or the percent
		/// difference when ShowDifferencePercentStatisticValues is set. A hidden left side returns
		/// "0".
		/// </summary>
		public string LeftComparisionCurrentAvgPressureAreaCM2Diff
		{
			get
			{
				if (this.ShowLeftValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return LeftComparisionCurrentAvgPressureAreaCM2DiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.LeftCurrentAvgPressureAreaCM2 - this.LeftComparisionCurrentAvgPressureAreaCM2 ).ToSignedString( 1 );
				}

				return "0";
			}
		}


		/// <summary>
		/// Percent difference of the left area, with the comparison value passed to PercDiff first
		/// and the current value second, like the other DiffPerc properties.
		/// </summary>
		public double LeftComparisionCurrentAvgPressureAreaCM2DiffPerc
		{
			get
			{
				if (this.ShowLeftValues)
					return ( MathExtension.PercDiff( LeftComparisionCurrentAvgPressureAreaCM2, LeftCurrentAvgPressureAreaCM2 ) );

				return 0;
			}
		}


		/// <summary>
		/// Right comparison area in square centimetres. It is stored in slot 1 whatever the
		/// visibility and read back as 0 while the right side is hidden.
		/// </summary>
		public double RightComparisionCurrentAvgPressureAreaCM2
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentAvgPressureAreaCM2[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentAvgPressureAreaCM2[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentAvgPressureAreaCM2" );
				this.NotifyPropertyChanged( "RightComparisionCurrentAvgPressureAreaCM2Diff" );
			}
		}

		/// <summary>
		/// Chooses between the percent and the absolute area difference for the right side. The
		/// absolute value is current minus comparison.
		/// </summary>
		public string RightComparisionCurrentAvgPressureAreaCM2Diff
		{
			get
			{
				if (this.ShowRightValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return RightComparisionCurrentAvgPressureAreaCM2DiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.RightCurrentAvgPressureAreaCM2 - this.RightComparisionCurrentAvgPressureAreaCM2 ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double RightComparisionCurrentAvgPressureAreaCM2DiffPerc
		{
			get
			{
				if (this.ShowRightValues)
					return ( MathExtension.PercDiff( this.RightComparisionCurrentAvgPressureAreaCM2, this.RightCurrentAvgPressureAreaCM2 ) );

				return 0;
			}
		}


		/// <summary>
		/// Left comparison maximum pressure. The setter refreshes the diff text, which is derived
		/// from it.
		/// </summary>
		public float LeftComparisionCurrentMaxPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionCurrentMaxPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentMaxPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentMaxPressure" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentMaxPressureDiff" );
			}
		}

		/// <summary>
		/// With percent mode off, shows current left maximum minus comparison maximum. For example,
		/// 80.0 against 75.0 gives 5.0 passed to ToSignedString(1).
		/// </summary>
		public string LeftComparisionCurrentMaxPressureDiff
		{
			get
			{
				if (this.ShowLeftValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return LeftComparisionCurrentMaxPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.LeftCurrentMaxPressure - this.LeftComparisionCurrentMaxPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		/// <summary>
		/// Percent difference of the maximum pressures, computed by MathExtension.PercDiff from the
		/// comparison and current values in that order.
		/// </summary>
		public double LeftComparisionCurrentMaxPressureDiffPerc
		{
			get
			{
				if (this.ShowLeftValues)
					return ( MathExtension.PercDiff( LeftComparisionCurrentMaxPressure, LeftCurrentMaxPressure ) );

				return 0;
			}
		}


		/// <summary>
		/// Right comparison maximum pressure in slot 1 of m_ComparisionCurrentMaxPressure.
		/// </summary>
		public float RightComparisionCurrentMaxPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentMaxPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentMaxPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentMaxPressure" );
				this.NotifyPropertyChanged( "RightComparisionCurrentMaxPressureDiff" );
			}
		}

		/// <summary>
		/// Right maximum difference text, in percent or absolute mode like the other diff texts. It
		/// is "0" while the right side is hidden.
		/// </summary>
		public string RightComparisionCurrentMaxPressureDiff
		{
			get
			{
				if (this.ShowRightValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return RightComparisionCurrentMaxPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.RightCurrentMaxPressure - this.RightComparisionCurrentMaxPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double RightComparisionCurrentMaxPressureDiffPerc
		{
			get
			{
				if (this.ShowRightValues)
					return ( MathExtension.PercDiff( RightComparisionCurrentMaxPressure, RightCurrentMaxPressure ) );

				return 0;
			}
		}


		/// <summary>
		/// Left comparison minimum pressure, gated on ShowLeftValues like every other left-side
		/// getter.
		/// </summary>
		public float LeftComparisionCurrentMinPressure
		{
			get
			{
				if (ShowLeftValues)
					return ( this.m_ComparisionCurrentMinPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentMinPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionCurrentMinPressure" );
				this.NotifyPropertyChanged( "LeftComparisionCurrentMinPressureDiff" );
			}
		}

		/// <summary>
		/// Signed difference of the minimum pressures, current minus comparison, or their percent
		/// difference in percent mode.
		/// </summary>
		public string LeftComparisionCurrentMinPressureDiff
		{
			get
			{
				if (this.ShowLeftValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return LeftComparisionCurrentMinPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.LeftCurrentMinPressure - this.LeftComparisionCurrentMinPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double LeftComparisionCurrentMinPressureDiffPerc
		{
			get
			{
				if (this.ShowLeftValues)
					return ( MathExtension.PercDiff( LeftComparisionCurrentMinPressure, LeftCurrentMinPressure ) );

				return 0;
			}
		}


		/// <summary>
		/// Right comparison minimum pressure, stored in slot 1 and notified together with its diff
		/// text.
		/// </summary>
		public float RightComparisionCurrentMinPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionCurrentMinPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionCurrentMinPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionCurrentMinPressure" );
				this.NotifyPropertyChanged( "RightComparisionCurrentMinPressureDiff" );
			}
		}

		/// <summary>
		/// Right minimum difference text. It switches on ShowDifferencePercentStatisticValues and
		/// falls back to "0" when the right side is hidden.
		/// </summary>
		public string RightComparisionCurrentMinPressureDiff
		{
			get
			{
				if (this.ShowRightValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return RightComparisionCurrentMinPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.RightCurrentMinPressure - this.RightComparisionCurrentMinPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double RightComparisionCurrentMinPressureDiffPerc
		{
			get
			{
				if (this.ShowRightValues)
					return ( MathExtension.PercDiff( RightComparisionCurrentMinPressure, RightCurrentMinPressure ) );

				return 0;
			}
		}


		/// <summary>
		/// Left comparison average over the whole record, as opposed to the Current values above,
		/// stored in m_ComparisionOverallAvgPressure[0].
		/// </summary>
		public float LeftComparisionOverallAvgPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionOverallAvgPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionOverallAvgPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionOverallAvgPressure" );
				this.NotifyPropertyChanged( "LeftComparisionOverallAvgPressureDiff" );
			}
		}

		/// <summary>
		/// Overall left average difference, with the same percent or absolute choice as the
		/// current-value diffs.
		/// </summary>
		public string LeftComparisionOverallAvgPressureDiff
		{
			get
			{
				if (this.ShowLeftValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return LeftComparisionOverallAvgPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.LeftOverallAvgPressure - this.LeftComparisionOverallAvgPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double LeftComparisionOverallAvgPressureDiffPerc
		{
			get
			{
				if (this.ShowLeftValues)
					return ( MathExtension.PercDiff( LeftComparisionOverallAvgPressure, LeftOverallAvgPressure ) );

				return 0;
			}
		}

		/// <summary>
		/// Right comparison overall average in slot 1, read as 0 while the right side is hidden.
		/// </summary>
		public float RightComparisionOverallAvgPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionOverallAvgPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionOverallAvgPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionOverallAvgPressure" );
				this.NotifyPropertyChanged( "RightComparisionOverallAvgPressureDiff" );
			}
		}

		/// <summary>
		/// Right overall average difference, either as a percent via
		/// RightComparisionOverallAvgPressureDiffPerc or as current minus comparison.
		/// </summary>
		public string RightComparisionOverallAvgPressureDiff
		{
			get
			{
				if (this.ShowRightValues)
				{
					if (ShowDifferencePercentStatisticValues)
						return RightComparisionOverallAvgPressureDiffPerc.ToSignedString( 1 ) + "%";
					else
						return ( this.RightOverallAvgPressure - this.RightComparisionOverallAvgPressure ).ToSignedString( 1 );
				}

				return "0";
			}
		}

		public double RightComparisionOverallAvgPressureDiffPerc
		{
			get
			{
				if (this.ShowRightValues)
					return ( MathExtension.PercDiff( this.RightComparisionOverallAvgPressure, this.RightOverallAvgPressure ) );

				return 0;
			}
		}

		/// <summary>
		/// Left comparison overall total. The setter notifies the overall percent properties, which
		/// are computed from this total.
		/// </summary>
		public double LeftComparisionOverallTtlPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionOverallTtlPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionOverallTtlPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlPressure" );
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlPressurePercent" );
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlPressurePercentDiff" );
			}
		}

		/// <summary>
		/// Front part of the left overall total, stored in slot 0 of
		/// m_ComparisionOverallTtlFrontPressure.
		/// </summary>
		public double LeftComparisionOverallTtlFrontPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionOverallTtlFrontPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionOverallTtlFrontPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlFrontPressure" );
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlFrontPressurePercent" );
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlFrontPressurePercentDiff" );
			}
		}

		/// <summary>
		/// Back part of the left overall total. Its setter refreshes the matching percent and
		/// percent-difference properties.
		/// </summary>
		public double LeftComparisionOverallTtlBackPressure
		{
			get
			{
				if (this.ShowLeftValues)
					return ( this.m_ComparisionOverallTtlBackPressure[ 0 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionOverallTtlBackPressure[ 0 ] = value;
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlBackPressure" );
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlBackPressurePercent" );
				this.NotifyPropertyChanged( "LeftComparisionOverallTtlBackPressurePercentDiff" );
			}
		}


		/// <summary>
		/// Right comparison overall total in slot 1. Like the current-value totals, it is 0 to
		/// readers while ShowRightValues is false.
		/// </summary>
		public double RightComparisionOverallTtlPressure
		{
			get
			{
				if (this.ShowRightValues)
					return ( this.m_ComparisionOverallTtlPressure[ 1 ] );

				return 0;
			}
			set
			{
				this.m_ComparisionOverallTtlPressure[ 1 ] = value;
				this.NotifyPropertyChanged( "RightComparisionOverallTtlPressure" );
				this.NotifyPropertyChanged( "RightComparisionOverallTtlPressurePercent" );
				this.NotifyPropertyChanged( "RightComparisionOverallTtlPressurePercentDiff" );
			}
		}
		#endregion ISupportGeneralStatisticDataPlugin / ISupportGeneralStatisticData2Plugin - Interface

	}
}
