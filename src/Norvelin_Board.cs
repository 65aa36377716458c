using UnityEngine;
using UnityEngine.UI;

// What the boards of the Norvelin panel share: each is shown and hidden as a whole.
public class Norvelin_Board : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    // The phone number typed, 0 when it is empty or not a number.
    protected static long PhoneOf(InputField field)
    {
        long phone;
        long.TryParse(field.text, out phone);
        return phone;
    }
}

// The boards that ask for a verification code: the phone, a password and the code sent to the phone.
public class Norvelin_CodeBoard : Norvelin_Board
{
    public event System.Action<long> onVerification = delegate { };

    [SerializeField]
    protected InputField phone;
    [SerializeField]
    protected InputField password;
    [SerializeField]
    protected InputField code;
    [SerializeField]
    private Button get_code;

    protected virtual void Awake()
    {
        get_code.onClick.AddListener(() => onVerification(PhoneOf(phone)));
    }
}
