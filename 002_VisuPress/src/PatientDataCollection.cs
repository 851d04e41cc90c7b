/*
 * Picks one patient data source for the lifetime of the object: the settings-only constructor
 * builds a local HumanPatientDataCollection, while the server constructor builds a
 * CustomerDataCollection from the host address and web API prefix. CurrentCollection hands callers
 * whichever one was built, so they work through a single HumanPatientDataCollection reference
 * either way.
 */
using System;
using MasterDataComponents;
using VisuPress.Authentication;

namespace VisuPress
{
  public class PatientDataCollection
  {
    private CustomerDataCollection m_DataBaseCollection;
    private HumanPatientDataCollection m_LocalFileCollection;
    /// <summary>
    /// Set once by the constructor; the field it does not select stays null, so CurrentCollection
    /// must follow this flag.
    /// </summary>
    private bool UseDataBaseCollection;

    public PatientDataCollection(ref IVisuPressSettings defaultSettings)
    {
      UseDataBaseCollection = false;
      m_LocalFileCollection = new HumanPatientDataCollection(ref defaultSettings);
    }

    public PatientDataCollection(ref IVisuPressSettings defaultSettings,
                                 String serverHostAddress,
                                 String webApiPrefix)
    {
      UseDataBaseCollection = true;
      // The fourth argument is passed as null here.
      m_DataBaseCollection = new CustomerDataCollection(ref defaultSettings,
                                                        serverHostAddress,
                                                        webApiPrefix,
                                                        null);
    }

    public HumanPatientDataCollection CurrentCollection
    {
      get
      {
        if(UseDataBaseCollection)
        {
          return m_DataBaseCollection;
        }

        return m_LocalFileCollection;
      }
    }
  }
}
