/*
 * On Tab, moves focus from the selected UI element to the one below it, using the EventSystem
 * cached at start. An input field target first gets a synthetic pointer click so it becomes active
 * for typing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputTabSelect : MonoBehaviour
{
    EventSystem system;

    // Start is called before the first frame update
    private void Start()
    {
        system = EventSystem.current; //Присваиваем переменной адрес текущей сцены
    }

    // Update is called once per frame
    private void Update()
    {
        //Проверяем нажата ли клавиша табуляции
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            //Записываем адрес компонента Selectable элемента на который нужно переключиться
            Selectable next = system.currentSelectedGameObject?.GetComponent<Selectable>()?.FindSelectableOnDown();

            // FindSelectableOnDown follows the Selectable's navigation, so Tab order is the
            // downward navigation order. A null result at the last element, or with nothing
            // selectable selected, leaves focus where it is.
            if (next != null)
            {
                /*Для корректной работы Тэба получаем компонет инпут филда и посылаем событие клика мыши для разблокировки панели*/
                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                {
                    inputfield.OnPointerClick(new PointerEventData(system));
                }

                //Присваиваем текущему элементу адрес берущийся из компонента
                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }
    }
}
