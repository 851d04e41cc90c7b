/*
 * Validates text typed into master-data fields. The first rule rejects input that is empty after
 * trimming spaces. The second also rejects an account number already used by another record in the
 * application's current master-data collection. Both start from a valid result and replace it with
 * a failure that carries a resource message.
 */
using System;
using System.Globalization;
using System.Linq;

namespace VisuPress
{
  /// <summary>
  /// validates the empty field
  /// </summary>
  public class EmptyFieldRule : System.Windows.Controls.ValidationRule
  {
    /// <summary>
    /// reports the validation result
    /// </summary>
    /// <param name="value">input value</param>
    /// <param name="cultureInfo">culture</param>
    /// <returns>validation result</returns>
    public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      System.Windows.Controls.ValidationResult result = System.Windows.Controls.ValidationResult.ValidResult;

      // Only space characters are trimmed, so tabs count as content; value must be a non-null
      // string.
      if (((string)value).Trim(' ') == "")
      {
        result = new System.Windows.Controls.ValidationResult(false, Properties.MasterDataDetailsPage.EmptyTextValidationErrorMessage);
      }

      return result;
    }
  }

  /// <summary>
  /// validates the customer id field (not empty and unique)
  /// </summary>
  public class CustomerIdFieldRule : System.Windows.Controls.ValidationRule
  {
    /// <summary>
    /// reports the validation result
    /// </summary>
    /// <param name="value">input value</param>
    /// <param name="cultureInfo">culture</param>
    /// <returns>validation result</returns>
    public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      System.Windows.Controls.ValidationResult result = System.Windows.Controls.ValidationResult.ValidResult;

      var inputText = (string)value;
      // Trimming happens before the duplicate check, so " A1 " is compared as "A1".
      inputText = inputText.Trim(' ');

      if (inputText == "")
      {
        result = new System.Windows.Controls.ValidationResult(false, Properties.MasterDataDetailsPage.EmptyTextValidationErrorMessage);
      }
      else
      {
        VisuPressApp app = (VisuPressApp)System.Windows.Application.Current;
        MasterDataComponents.HumanPatientDataCollection customers = null;
        // The collection must match the mode: if the cast yields null, the lookup below fails.
        if(app.UseDataBaseServer)
        {
          customers = app.CurrentMasterDataCollection as MasterDataComponents.CustomerDataCollection;
        }
        else
        {
          customers = app.CurrentMasterDataCollection as MasterDataComponents.HumanPatientDataCollection;
        }
        // Both sides are lowercased, so "ab12" and "AB12" count as the same key.
        var existingSameKeys = customers.Collection.Where(it => it.AccountNumber.ToLower() == inputText.ToLower()).ToArray();
        if (existingSameKeys.Length > 0)
        {
          if (existingSameKeys.Length == 1)
          {
            // A single match is fine when it is the record being edited, so re-validating its own
            // unchanged number passes.
            if (!existingSameKeys.First().Id.Equals(customers.ActiveDataId))
            {
              result = new System.Windows.Controls.ValidationResult(false, Properties.MasterDataDetailsPage.IdNotUniqueValidationErrorMessage);
            }
          }
          else
          {
            // Two or more matches fail even if one of them is the active record.
            result = new System.Windows.Controls.ValidationResult(false, Properties.MasterDataDetailsPage.IdNotUniqueValidationErrorMessage);
          }
        }
      }
      
      return result;
    }
  }
}
