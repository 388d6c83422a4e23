/*
 * Declares a form type that adds nothing of its own and takes all its behaviour from efs1_272_3d.
 */
namespace WpfFormsRes.forms.pfr.efs1
{
    public class efs1_2024_01_01 : efs1_272_3d
    {

    }
}
