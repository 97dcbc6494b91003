// The JavaScript functions that the pages call.
function showMessage(text, color) {
    const box = document.createElement('div');
    box.className = 'site-message';
    box.style.background = color;
    box.textContent = text;
    document.body.appendChild(box);
    setTimeout(() => box.remove(), 4000);
}

window.AddingSuccess = () => showMessage('Lưu thành công!', '#2e7d32');
window.SomethingWentWrong = () => showMessage('Có lỗi xảy ra, vui lòng thử lại.', '#c62828');
window.ScrollToWorkSection = () => document.getElementById('workSection')?.scrollIntoView({ behavior: 'smooth' });
window.GetScreenWidth = () => window.innerWidth;
// Marks the header once the page is scrolled.
window.activateScrollNav = () => {
    window.onscroll = () => document.querySelector('header')?.classList.toggle('stuck', window.scrollY > 40);
};
