#!/bin/sh
# Stand-in for the application that the updater updates and starts again:
# it only records the arguments it was started with, a line a start, in app.log beside it.
echo "$@" >> "$(dirname "$0")/app.log"
