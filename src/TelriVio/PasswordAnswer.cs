/*
 * Holds a password answer together with a flag saying whether it should be saved.
 */
namespace TelriVio
{


public class PasswordAnswer
{
		
  
    private string m_password;
    public string Password
    {
        get { return m_password; }
        set { m_password = value; }
    }
		
  
    private  bool m_save;
    public bool Save
    {
        get { return m_save; }
        set { m_save = value; }
    }
    
    public PasswordAnswer() {} 
    
    public PasswordAnswer(string password, bool save)
    {
        // A null password is stored as an empty string.
        if (password != null)
            Password = password;
        else
            Password = "";
        Save = save;
    }
}
}
